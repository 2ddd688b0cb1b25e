/*
 * A vertical marker line beside the table rows of one reading chain, with optional top and bottom
 * cap images. It is visible only when the column index is 1, the sort equals ActiveSort
 * (descending) and it has not been hidden with HideChainLine. On its first activation it asks the
 * supplied callback for the chain's table position, sets the caps, caches the position and raises
 * OnPositionChange. The overload of Initialize that takes chain parts and the callback must run
 * before SetChainLineActive turns the line on.
 */
using SytaRen.TransferModel.Planning;
using SytaRen.Utilities.Extensions;
using SytaRen.Table;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;

namespace SytaRen
{
	public class ChainLine : MonoBehaviour
	{
		[SerializeField]
		private Image top = null;
		[SerializeField]
		private Image bottom = null;
		[SerializeField]
		private Image line = null;

		public long ChainId { get; private set; }

		public bool HideChain { get; private set; }

		private readonly Sorting ActiveSort = Sorting.Descending;

		/// <summary>
		/// Maps the chain's (chain info, long) parts to their cell in the table; supplied through
		/// Initialize.
		/// </summary>
		private C5.Fun<IEnumerable<System.Tuple<PlannedReadingChain.ChainInfo, long>>, ChainTablePosition> _getChainPosition;
		private IEnumerable<System.Tuple<PlannedReadingChain.ChainInfo, long>> _chainParts;

		private ChainTablePosition _currentPosition;
		
		public UnityEvent OnObjectDestroyed;
		public UnityEvent<ChainLine> OnPositionChange;

		[CanBeNull]
		public ChainTablePosition GetCurrentPosition() => _currentPosition;

		private bool IsActive
		{
			get;
			set;
		}

		public void Initialize(long chainId)
		{
			ChainId = chainId;
			HideChain = false;
		}
		
		public void Initialize(long chainId, IEnumerable<System.Tuple<PlannedReadingChain.ChainInfo, long>> chainParts, C5.Fun<IEnumerable<System.Tuple<PlannedReadingChain.ChainInfo, long>>, ChainTablePosition> getChainPosition)
		{
			ChainId = chainId;
			_chainParts = chainParts;
			_getChainPosition = getChainPosition;
			HideChain = false;
		}

		void Start()
		{
		}

		void Update()
		{
		}

		void OnDestroy()
		{
			if (OnObjectDestroyed != null)
				OnObjectDestroyed.Invoke();
		}

		public void SetTopImage(Sprite sprite)
		{
			top.SetSprite(sprite);
		}

		public void SetBottomImage(Sprite sprite)
		{
			bottom.SetSprite(sprite);
		}

		public void ToggleTopImage(bool isActive)
		{
			top.gameObject.SetActive(isActive);
		}

		public void ToggleBottomImage(bool isActive)
		{
			bottom.gameObject.SetActive(isActive);
		}

		public void SetLineWidth(int pixels)
		{
			line.rectTransform.sizeDelta = new Vector2(pixels, line.rectTransform.sizeDelta.y);
		}

		public void SetColor(Color color)
		{
			top.color = color;
			bottom.color = color;
			line.color = color;
		}

		public void SetChainLineActive(int columnIndex, Sorting sort)
		{
			// Any other column index or sort direction deactivates the line.
			IsActive = columnIndex == 1 && sort == ActiveSort;
			UpdateActive();
		}

		private void UpdateActive()
		{
			if (IsActive)
				InitializePosition();

			// HideChain overrides activity, but the position is still computed when the line is
			// active.
			gameObject.SetActive(IsActive && !HideChain);
		}
		
		public void HideChainLine()
		{
			HideChain = true;
			UpdateActive();
		}

		public void ShowChainLine()
		{
			HideChain = false;
			UpdateActive();
		}

		private void InitializePosition()
		{
			// The position is computed once; later activations reuse the cached value and do not
			// raise OnPositionChange again.
			if (_currentPosition != null) return;

			var minChainPart = _chainParts.MinBy(r => r.Item1.ChainIndex);
			var maxChainPart = _chainParts.MaxBy(r => r.Item1.ChainIndex);

			var chainPosition = _getChainPosition(_chainParts);
			
			// Caps change only when the table shows fewer rows than the chain has. For example,
			// chain length 5, shown indices 0 to 2 and RowSpan 3: 3 < 5, isFirst is true and
			// isLast (2 == 4) is false, so under descending sort the top cap hides and the bottom
			// cap shows.
			if (chainPosition.RowSpan < minChainPart.Item1.ChainLength)
			{
				var isFirstChainPart = minChainPart.Item1.ChainIndex == 0;
				var isLastChainPart = maxChainPart.Item1.ChainIndex == maxChainPart.Item1.ChainLength - 1;
				
				
				// In descending order the top cap belongs to the chain's last part and the bottom
				// cap to its first part.
				if (ActiveSort == Sorting.Ascending)
				{
					ToggleTopImage(isFirstChainPart);
					ToggleBottomImage(isLastChainPart);	
				}
				else
				{
					ToggleTopImage(isLastChainPart);
					ToggleBottomImage(isFirstChainPart);
				}

			}



			_currentPosition = chainPosition;
			OnPositionChange.Invoke(this);
		}
	}
}
