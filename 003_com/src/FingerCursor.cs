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
				var pos = value.Value.position;
				RectTransform.position = pos;
				Text.text = value.Value.fingerId.ToString();
				gameObject.SetActive(true);
			}
		}
	}
}
