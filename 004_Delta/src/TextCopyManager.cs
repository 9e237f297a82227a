/*
 * Sits beside an InputFieldCustom and sets it up for copying text. At Start it turns off
 * select-all on focus. It shows the text-cursor texture while the pointer is over the field and
 * restores the default cursor when the pointer leaves. Clicks are passed on to an optional
 * RegexHypertext.
 */
using UnityEngine;
using UnityEngine.EventSystems;


/// <summary>
/// InputFieldにフォーカスしたときのカーソル操作のクラス.
/// </summary>
[RequireComponent(typeof(InputFieldCustom))]
public class TextCopyManager : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
	// コピー可能なテキストカーソルテクスチャ
	[SerializeField]
	private Texture2D textCorsorTexture;
	[SerializeField]
	private Hypertext.RegexHypertext regexHypertext;

	private InputFieldCustom inputFieldCustom;

	/// <summary>
	/// 初期化.
	/// </summary>
	private void Start()
	{
		// コンポーネントを取得する.
		inputFieldCustom = GetComponent<InputFieldCustom>();
		// With select-all off, a drag places the caret at the press point, so the user can mark
		// part of the text.
		inputFieldCustom.OnFocusSelectAll = false;
	}

	/// <summary>
	/// インプットテキストボックスにカーソルを合わせたときのコールバック.
	/// </summary>
	/// <param name="eventData">イベント。.</param>
	public void OnPointerEnter(PointerEventData eventData)
	{
		// カーソルを選択可能に変更する.
		inputFieldCustom.ChangeCursor(InputFieldCustom.CursorType.TextCorsor, textCorsorTexture);

	}

	/// <summary>
	/// インプットテキストボックスからカーソルが外れたときのコールバック.
	/// </summary>
	/// <param name="eventData">イベント。.</param>
	public void OnPointerExit(PointerEventData eventData)
	{
		// カーソルを元の状態に戻す.
		inputFieldCustom.ChangeCursor();
	}

	/// <summary>
	/// Hypertextのクリックイベントを起動させる
	/// </summary>
	/// <param name="eventData"></param>
	public void OnPointerClick(PointerEventData eventData)
	{
		// The Unity object test skips forwarding when no RegexHypertext is assigned or it has been
		// destroyed.
		if (regexHypertext)
		{
			regexHypertext.OnPointerClick(eventData);
		}

	}
}
