using System;

public abstract class SortAlgolithms{
    /// <summary>
    /// 昇順
    /// </summary>
    public static int Ascending<T>( T _target1, T _target2 ) where T : IComparable {
        return _target1.CompareTo(_target2);
    }

    /// <summary>
    /// 降順
    /// </summary>
    public static int Descending<T>( T _target1, T _target2 ) where T : IComparable {
        // Swapping the arguments reverses the order, so 9 sorts before 2.
        return _target2.CompareTo(_target1);
    }

    /// <summary>
    /// 指定した文字列を含んでいるかチェック
    /// </summary>
    /// <param name="objName"></param> 調べたい文字列
    /// <param name="searchStr"></param> 検索文字列
    public static bool ContainsName(string objName,string searchStr)
    {
        // Ordinal and case-sensitive. Throws if either string is null.
        if (objName.Contains(searchStr))
            return true;
        else
            return false;
    }

}
