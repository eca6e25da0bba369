/*
 * Abstract source for a variable-height list: subclasses report the item count, each item's height
 * at a given width, whether it can be drawn, and draw it into a rectangle. They call
 * DoValuesChanged after a data change so ValuesChanged subscribers can refresh.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace MelnoTec.Common.GUI.DynamicListView
{
	public abstract class DynamicListDatasource
	{
		public abstract long NumItems { get; }
		
		public abstract int GetItemHeightForWidth(long item, Graphics g, int width);
		public abstract bool CanDrawItem(long item);
		public abstract void DrawItem(long item, Graphics g, Rectangle rect);
		
		private EventHandler valuesChanged;
		
		public event EventHandler ValuesChanged
		{
			add
			{
				// Lock-free subscribe: if another thread replaced the delegate between the read
				// and the swap, CompareExchange returns that newer value and the loop retries with
				// it.
				EventHandler eh = valuesChanged;
				while (true)
				{
					EventHandler comparand = eh;
					EventHandler combined = (EventHandler)Delegate.Combine(comparand, value);
					eh = System.Threading.Interlocked.CompareExchange(ref valuesChanged, combined, comparand);
					if (ReferenceEquals(eh, comparand))
						break;
				}
			}
			
			remove
			{
				EventHandler eh = valuesChanged;
				while (true)
				{
					EventHandler comparand = eh;
					EventHandler remaining = (EventHandler)Delegate.Remove(comparand, value);
					eh = System.Threading.Interlocked.CompareExchange(ref valuesChanged, remaining, comparand);
					if (ReferenceEquals(eh, comparand))
						break;
				}
			}
		}
		
		protected DynamicListDatasource()
		{
		}
		
		protected void DoValuesChanged()
		{
			// Passing the field as an argument gives RaiseEvent one snapshot, so the null check
			// and the call see the same delegate.
			RaiseEvent(valuesChanged, this);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void RaiseEvent(EventHandler handler, object sender)
		{
			if (handler != null)
			{
				handler(sender, EventArgs.Empty);
			}
		}
	}
}
