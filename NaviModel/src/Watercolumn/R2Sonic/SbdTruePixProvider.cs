/*
 * Serves water column images from the stored file through a TruepixIndex that is rebuilt only when
 * needed. SetFile just stores the name; isValid, getTimeRange and getImageNearestTime each call
 * updateIndex first, which builds a new index only when the index's fn differs from the stored
 * name.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Utils;
using System;

namespace NaviModel.Watercolumn.R2Sonic
{
	class SbdTruePixProvider : ImageProvider
	{
		string fn;
		internal override string getFileOrFolderAssociated()
		{
			return fn;
		}

		public override void SetFile(string fn)
		{
			this.fn = fn;
		}


		internal override bool isValid()
		{
			updateIndex();

			return index.isValid();
		}

		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
		}

		public override void Serialize(ESerializer ser)
		{
		}




		public override TimeRange getTimeRange()
		{
			updateIndex();

			return index.getTimeRange();
		}

		public override FanImage getImageAtIndex(int head, int index)
		{
			return null;
		}

		public override FanImage getImageAtPingNumber(int head, int pingno)
		{
			return null;
		}

		TruepixIndex index = new TruepixIndex();

		public override FanImage getImageNearestTime(int head, DateTime t)
		{
			updateIndex();

			
			return index.getImageNearestTime(head, t);
			
		}



		private void updateIndex()
		{
			// A matching name keeps the current index, so repeated queries on the same file do not
			// build a new one.
			if (fn == index.fn) return;

			index = new TruepixIndex(fn);
		}
	}
}
