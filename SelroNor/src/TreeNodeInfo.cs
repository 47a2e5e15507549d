using System;
using System.Collections.Generic;
using System.Drawing;

namespace SelroNor
{
    /// <summary>
    /// What a node adds to its line in the project tree, filled by ESelectable.GetTreeNodeInfo:
    /// a check box state, status bulbs, and a sequence mark with its message.
    /// </summary>
    public class TreeNodeInfo
    {
        /// <summary>Arrows of a node in a sequence: it has a previous and/or a next one.</summary>
        [Flags]
        public enum eSequenceState { none = 0, previous = 1, next = 2 }

        /// <summary>-1: no check box, 0: unchecked, 1: checked.</summary>
        public int checkState = -1;

        public StatusBulbs status_bulps = new StatusBulbs();

        public eSequenceState sequenceState = eSequenceState.none;

        public string sequenceMessage;
    }

    /// <summary>The row of status bulbs shown after a tree node's label, left to right.</summary>
    public class StatusBulbs
    {
        /// <summary>
        /// The kind of a bulb, which sets its colour (see StatusBulb.GetColor); the callers' several
        /// spellings of one state share a colour.
        /// </summary>
        public enum Type
        {
            ACTIVE, BulpGreen, GREEN, Green, green, GreenDot, GreenOk, OK, Ok, ON, READY, ready,
            BulpRed, ERROR, Error, failure, FILE_ASSOCIATED_ERROR, NO, RED, Red, red, RedBness, RedDot, Stop,
            WARNING, Warning, warning, YellowDot, YellowMaybe, Unknown, Orange, handshaking,
            INACTIVE, Disabled, OFF, Off, NOTCONNECTED, NotConnected,
            Info, info, action, LOCAL_OBJECT, STATUS_BULB, Rectangle
        }

        public List<StatusBulb> status_bulps = new List<StatusBulb>();

        public int Count => status_bulps.Count;

        public void Add(StatusBulb bulb)
        {
            if (bulb != null)
                status_bulps.Add(bulb);
        }

        public void Add(Type type, string text)
        {
            Add(new StatusBulb(type, text));
        }

        /// <summary>A green bulb with onText when on is true, else a grey one with offText.</summary>
        public void Add(bool on, string onText, string offText)
        {
            Add(new StatusBulb(on ? Type.ON : Type.OFF, on ? onText : offText));
        }
    }

    /// <summary>One status bulb: its kind, tooltip text and an optional icon name drawn instead of the dot.</summary>
    public class StatusBulb
    {
        public StatusBulbs.Type type;
        public string text;
        public string icon;

        public StatusBulb(StatusBulbs.Type type, string text, string icon = null)
        {
            this.type = type;
            this.text = text;
            this.icon = icon;
        }

        // The fixed palette of the tree (the same values as Alvetro.Utils.CoreColors).
        internal static readonly Color Red = Color.FromArgb(149, 20, 20);
        internal static readonly Color Green = Color.FromArgb(7, 108, 7);
        internal static readonly Color Yellow = Color.FromArgb(178, 112, 17);
        internal static readonly Color Blue = Color.FromArgb(31, 120, 193);
        internal static readonly Color Grey = Color.FromArgb(64, 64, 64);

        public virtual Color GetColor()
        {
            switch (type)
            {
                case StatusBulbs.Type.ACTIVE: case StatusBulbs.Type.BulpGreen: case StatusBulbs.Type.GREEN:
                case StatusBulbs.Type.Green: case StatusBulbs.Type.green: case StatusBulbs.Type.GreenDot:
                case StatusBulbs.Type.GreenOk: case StatusBulbs.Type.OK: case StatusBulbs.Type.Ok:
                case StatusBulbs.Type.ON: case StatusBulbs.Type.READY: case StatusBulbs.Type.ready:
                    return Green;
                case StatusBulbs.Type.BulpRed: case StatusBulbs.Type.ERROR: case StatusBulbs.Type.Error:
                case StatusBulbs.Type.failure: case StatusBulbs.Type.FILE_ASSOCIATED_ERROR: case StatusBulbs.Type.NO:
                case StatusBulbs.Type.RED: case StatusBulbs.Type.Red: case StatusBulbs.Type.red:
                case StatusBulbs.Type.RedBness: case StatusBulbs.Type.RedDot: case StatusBulbs.Type.Stop:
                    return Red;
                case StatusBulbs.Type.WARNING: case StatusBulbs.Type.Warning: case StatusBulbs.Type.warning:
                case StatusBulbs.Type.YellowDot: case StatusBulbs.Type.YellowMaybe: case StatusBulbs.Type.Unknown:
                case StatusBulbs.Type.Orange: case StatusBulbs.Type.handshaking:
                    return Yellow;
                case StatusBulbs.Type.INACTIVE: case StatusBulbs.Type.Disabled: case StatusBulbs.Type.OFF:
                case StatusBulbs.Type.Off: case StatusBulbs.Type.NOTCONNECTED: case StatusBulbs.Type.NotConnected:
                    return Grey;
                default:
                    return Blue;
            }
        }
    }

    /// <summary>A bulb that shows a colour swatch (a layer's drawing colour) instead of a state.</summary>
    public class ColorWidget : StatusBulb
    {
        private readonly Color color;

        public ColorWidget(Color color) : base(StatusBulbs.Type.Rectangle, null)
        {
            this.color = color;
        }

        public override Color GetColor() => color;
    }
}
