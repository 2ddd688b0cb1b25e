/*
 * Linear loader that keeps at most maxPages page objects alive and evicts the least recently
 * requested one. Newly loaded pages count as requested.
 */
using System.Collections.Generic;
using SytaRen.Components.Page;
using SytaRen.Screen;
using UnityEngine;
using UnityEngine.Events;

namespace SytaRen
{
	public class PageLoaderLimited
			: PageLoader
	{
		[SerializeField]
		private int maxPages = 5;

		private LinkedList<int> visited;

		protected override void Awake()
		{
			base.Awake();
			visited = new LinkedList<int>();
		}

		protected override void Start()
		{
			base.Start();
			// Marks each newly loaded page as visited.
			OnPageLoaded.AddListener(i => GetPage(i));
		}

		public override void ClearPages()
		{
			base.ClearPages();
			visited.Clear();
		}

		public override IPage GetPage(int index)
		{
			// Moves the index to the front. Example: with maxPages 5 and visited 4,3,2,1,0,
			// requesting 5 destroys page 0's object while its layout stays.
			var result = base.GetPage(index);
			if (visited.Contains(index))
			{
				visited.Remove(index);
				visited.AddFirst(index);
			}
			else
			{
				visited.AddFirst(index);
				while (visited.Count > maxPages)
				{
					DestroyPage(visited.Last.Value);
					visited.RemoveLast();
				}
			}

			return result;
		}

		public override void CollectCustomData(DataCollector data)
		{
			base.CollectCustomData(data);
			data["MaxPages"] = maxPages;
			data["Visited"] = visited != null ? string.Join(", ", visited) : null;
		}
	}
}
