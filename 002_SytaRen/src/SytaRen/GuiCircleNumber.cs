/*
 * Shows a number inside a circle, with a text child holding the number and an image child drawing
 * the circle; either one is found among the children if it is not assigned in the inspector.
 */
using SytaRen.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SytaRen {

	public class GuiCircleNumber : MonoBehaviour
	{
		[SerializeField] private TMP_Text label = null;
		[SerializeField] private Image image = null;

		void Awake(){

			if (label == null){
				label = GetComponentInChildren<TMP_Text>();
			}

			if (image == null){
				image = GetComponentInChildren<Image>();
			}
		}

		public void SetNumber(int number){
			if (label != null){
				label.text = number.ToString();
			}
		}

		public void SetNumberColor(Color textColor){
			if (label != null){
				label.color = textColor;
			}
		}

		public void SetCircleSprite(Sprite sprite){
			// Calling Awake here fills in the image reference even if Unity has not yet called
			// Awake, which happens while the object is still inactive.
			Awake();
			image.SetSprite(sprite);
		}

		public void SetCircleColor(Color color){
			Awake();
			image.color = color;
		}

	}
}
