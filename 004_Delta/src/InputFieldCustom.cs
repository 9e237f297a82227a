/*
 * Extends InputField with a swappable text cursor and an option to turn off select-all on focus.
 * When OnFocusSelectAll is false, a press hides the selection colour, and a drag then moves the
 * caret to the press point and restores the colour saved in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// 自作のインプットフィールド
/// </summary>
public class InputFieldCustom : InputField
{
	private Color baseSelectionColor;

	// カーソルタイプ
	public enum CursorType
	{
		None,        // ノーカーソル.
		TextCorsor,  // テキスト選択カーソル.
	}

	// カーソルのフラグ設定
	public void ChangeCursor(CursorType _cursorType = CursorType.None, Texture2D _cursorTexture = null)
	{
		// カーソルが未登録ならカーソルタイプをなしにしておく
		if (_cursorTexture == null)
		{
			// With no texture the type falls back to None, so the default cursor is restored and
			// the texture's size is never read from a null reference.
			_cursorType = CursorType.None;
		}

		// カーソルタイプが０以外（カーソルあり）の場合
		if (_cursorType != CursorType.None)
		{
			// タイプで分岐
			if (_cursorType == CursorType.TextCorsor)
			{
				// テキストカーソルにセットする
				Cursor.SetCursor(_cursorTexture, new Vector2(_cursorTexture.width / 2, _cursorTexture.height / 2), CursorMode.Auto);
			}
		}
		// カーソルタイプが０の場合（カーソルなし）な場合
		else
		{
			Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
		}
	}

	/// <summary>
	/// キャレットポジションを指定座標に移動する処理
	/// </summary>
	/// <param name="_pos"></param>
	public void ChangeCaretPosition(Vector2 _pos)
	{
		// ScreenToLocal converts the screen point into the text's local space.
		// GetCharacterIndexFromPosition counts from the first visible character, so m_DrawStart is
		// added to turn that into an index in the full text.
		Vector2 resultPos = ScreenToLocal(_pos);
		selectionAnchorPosition = GetCharacterIndexFromPosition(resultPos) + m_DrawStart;
	}

	[SerializeField]
	// フォーカス取得時の全選択処理のON/OFF
	private bool onFocusSelectAll = true;
	public bool OnFocusSelectAll
	{
		get
		{
			return onFocusSelectAll;
		}
		set
		{
			onFocusSelectAll = value;
		}
	}

	/// <summary>
	///  選択色を保持する
	/// </summary>
	protected override void Start()
	{
		// The colour set in the inspector is saved here, before OnPointerDown can replace it with
		// Color.clear, so that OnDrag can put it back.
		baseSelectionColor = selectionColor;
	}

	/// <summary>
	/// 全選択しない場合は選択色を消す
	/// </summary>
	public override void OnPointerDown(PointerEventData eventData)
	{
		if (!OnFocusSelectAll)
		{
			// Hiding the selection colour keeps the press from showing a highlight until a drag
			// sets the caret itself.
			selectionColor = Color.clear;
		}

		// 親クラスの実体を呼ぶ
		base.OnPointerDown(eventData);
	}

	/// <summary>
	/// 全選択しない場合はキャレットを押下位置に移動し、選択色を戻す
	/// </summary>
	public override void OnDrag(PointerEventData eventData)
	{
		if (!OnFocusSelectAll)
		{
			ChangeCaretPosition(eventData.pressPosition);
			selectionColor = baseSelectionColor;
		}

		// 親クラスの実体を呼ぶ
		base.OnDrag(eventData);

	}
}
