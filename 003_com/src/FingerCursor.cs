/*
 * Marks one touch on screen: setting a touch moves the marker to its position and labels it with
 * the finger id, and setting null hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class FingerCursor : MonoBehaviour
{
	[SerializeField] private Image Image;
	[SerializeField] private Text Text;
	[SerializeField] private RectTransform RectTransform;

	public Touch? Touch
	{
		set
		{
			if (!value.HasValue)
			{
				gameObject.SetActive(false);
			}
			else
			{
				RectTransform.position = value.Value.position;
				Text.text = value.Value.fingerId.ToString();
				gameObject.SetActive(true);
			}
		}
	}
}
