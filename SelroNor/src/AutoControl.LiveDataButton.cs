using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Alvetro.Utils.LiveData;

namespace SelroNor
{
    public partial class AutoControl
    {
        public partial class Handler
        {
            /// <summary>
            /// A button that asks the user for a live data feed (of the types listed; all when null) and hands the
            /// button and the feed chosen (null when cancelled) to onSelected.
            /// </summary>
            public class LiveDataButton : Button
            {
                public LiveDataButton(LiveDataHandler handler, Action<object, TimeSeriesKey> onSelected, string caption, List<Type> types)
                {
                    Click += (s, e) => onSelected(this, types == null ? handler.SelectLiveDataType() : handler.SelectLiveDataType(types, caption));
                }
            }
        }
    }
}
