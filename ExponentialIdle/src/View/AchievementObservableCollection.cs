/*
 * Rewrites the contents in place through the underlying Items list, which raises no per-item
 * events, then sends a single Reset so bound views refresh once.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;
using System.Collections.Generic;

namespace ExponentialIdle.View
{
    public class AchievementObservableCollection : ObservableCollection<AchievementViewModel>
	{
		public void ReplaceAll(List<AchievementViewModel> other)
		{
			int i;
			for(i = 0; i < Items.Count && i < other.Count; i++)
			{
				Items[i] = other[i];
			}
			for (; i < other.Count; i++)
				Items.Add(other[i]);

			// The index stays at other.Count, and each removal shifts later items down until the
			// counts match.
			for (i = other.Count; i < Items.Count;)
				Items.RemoveAt(i);

			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}
    }
}
