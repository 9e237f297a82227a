// Stand-in for UnityEngine.RequireComponentAttribute (Unity engine attribute: components AddComponent adds first).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponentAttribute : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponentAttribute(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponentAttribute(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponentAttribute(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }
}
