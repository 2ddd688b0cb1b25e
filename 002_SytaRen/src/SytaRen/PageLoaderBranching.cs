/*
 * Loader for branching books. After the end is found, the end page is any page that no token
 * follows, rather than the last laid-out page. Its factory picks the prefab by reading format,
 * linear or branching, and initialises the result. Any other format throws.
 */
using System;
using SytaRen.Books;
using SytaRen.Components.Page;
using SytaRen.Screen;
using SytaRen.Services;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Extensions;
using PridaVia.Enum;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

namespace SytaRen
{
	public class PageLoaderBranching
			: PageLoaderBase
	{
		public override bool IsEndPage(int pageIndex)
		{
			return endFound && !IsNextPageAvailable(pageIndex);
		}

		private bool IsCurrentPageAvailable(int pageIndex)
		{
			// Indexes the token loader by the page index itself, not by a token index.
			return tokenLoader[pageIndex] != null;
		}


		public class Factory
				: PageLoaderBase.Factory
		{
			public class Custom
					: PageLoaderBase.Factory.Custom
			{
				public override PageLoaderBase Create(RectTransform target, BookReadingFormat bookReadingFormat)
				{
					Debug.Log($"Create PageLoaderBase  bookReadingFormat: {bookReadingFormat}");

					PageLoaderBase result;

					switch (bookReadingFormat)
					{
						case BookReadingFormat.LinearReading:
							result = Container.InstantiatePrefabResourceForComponent<PageLoader>("Instantiate/General/PageLoader");
							break;
						case BookReadingFormat.Branching:
							result = Container.InstantiatePrefabResourceForComponent<PageLoaderBranching>("Instantiate/General/PageLoaderBranching");
							break;
						default:
							throw new ArgumentOutOfRangeException(nameof(bookReadingFormat), bookReadingFormat, null);
					}

					// Init runs for either type, so both start with a word layout group built for
					// the given format.
					result.Init(target, bookReadingFormat);

					return result;
				}
			}
		}
	}
}
