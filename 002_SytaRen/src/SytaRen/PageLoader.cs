/*
 * Linear-reading loader that adds no behaviour to PageLoaderBase. Its factory builds it from a
 * prefab resource and initialises it before handing it out.
 */
using System;
using System.Diagnostics;
using SytaRen.Books;
using SytaRen.Components.Page;
using SytaRen.Help;
using SytaRen.Screen;
using SytaRen.Screen.Controller;
using SytaRen.Services;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Extensions;
using PridaVia.Enum;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;
using Debug = UnityEngine.Debug;
using Toggle = UnityEngine.UI.Toggle;
using static System.Math;
using SytaRen.Utilities;
using SytaRen.Utilities.Extensions;
using SytaRen.Utilities.BBCode;

#pragma warning disable 0618

namespace SytaRen
{
	public class PageLoader
			: PageLoaderBase
	{
		public class Factory
				: PageLoaderBase.Factory
		{
			public class Custom
					: PageLoaderBase.Factory.Custom
			{
				public override PageLoaderBase Create(RectTransform target, BookReadingFormat bookReadingFormat)
				{
					Debug.Log("Cleate PageLoader");
					// The prefab at this resource path must carry a PageLoader component. Init
					// then runs Start and builds the word layout group for the given format before
					// the caller gets the loader.
					var result = Container.InstantiatePrefabResourceForComponent<PageLoader>("Instantiate/General/PageLoader");
					result.Init(target, bookReadingFormat);
					return result;
				}
			}
		}
	}
}
