/*
 * Edits a triangulation interactively by rejecting triangles or flipping lines, with a linear
 * undo/redo history. OnMouseDown applies the edit to the triangulator first and only then records
 * it. history[0..pos) holds the applied actions and the entries from pos onward can be redone.
 * Each action is self-inverse: undo and redo make the same toggling call. After every change the
 * survey's playlist is marked dirty and all views refresh.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using static Alvetro.Utils.Extensions;

namespace NaviModel
{
  internal class TinSurveyEditor : SelroNor.AutoForm.Host
  {
    /// <summary>
    /// Set from outside as the pointer moves. getTriangle and getLine expose them only in the
    /// matching mode.
    /// </summary>
    public Alvetro.Common.MGeometry.Triangulator.tinTriangle mouseHooverTriangle;
    public Alvetro.Common.MGeometry.Triangulator.tinLine mouseClosestLine;
    private Alvetro.Common.MGeometry.Triangulator triangulator;
    private TinSurvey tin;

    private abstract class action
    {
      public abstract void undo(Alvetro.Common.MGeometry.Triangulator triangulator);
      internal abstract void redo(Alvetro.Common.MGeometry.Triangulator triangulator);
    }

    private class delete : action
    {
      private Alvetro.Common.MGeometry.Triangulator.tinTriangle t;

      public delete(Alvetro.Common.MGeometry.Triangulator.tinTriangle mouseHooverTriangle)
      {
        this.t = mouseHooverTriangle;
      }

      /// <summary>
      /// Toggles the deleted state, so the same code serves both undo and redo.
      /// </summary>
      public override void undo(Alvetro.Common.MGeometry.Triangulator triangulator)
      {
        if (t.isDeleted)
          triangulator.enableTriangle (t);
        else
          triangulator.deleteTriangle(t);
      }

      internal override void redo(Alvetro.Common.MGeometry.Triangulator triangulator)
      {
        if (t.isDeleted)
          triangulator.enableTriangle(t);
        else
          triangulator.deleteTriangle(t);
      }
    }

    private class flip : action
    {
      private Alvetro.Common.MGeometry.Triangulator.tinLine mouseClosestLine;

      public flip(Alvetro.Common.MGeometry.Triangulator.tinLine mouseClosestLine)
      {
        this.mouseClosestLine = mouseClosestLine;
      }

      public override void undo(Alvetro.Common.MGeometry.Triangulator triangulator)
      {
        // Flipping the stored line again is used to reverse the earlier flip. redo makes the
        // identical call.
        triangulator.flipLine(mouseClosestLine);
      }

      internal override void redo(Alvetro.Common.MGeometry.Triangulator triangulator)
      {
        triangulator.flipLine(mouseClosestLine);
      }
    }

    private List<action> history = new List<action>();
    private modes mode;
    /// <summary>
    /// Count of applied history entries. It is 0 when everything is undone and history.Count when
    /// nothing is.
    /// </summary>
    private int pos;

    public TinSurveyEditor(TinSurvey tin, Alvetro.Common.MGeometry.Triangulator t)
    {
      this.tin = tin;
      this.triangulator = t;
    }

    public void ExposeGui(Handler v)
    {
      v.RadioEnum<modes>("Mode", ref mode, true);
      v.KRow("undorow").button("Undo", onclick, sss)
        .button("Redo", onclick, sss);
    }

    /// <summary>
    /// Enables Undo only when something is applied and Redo only when undone entries remain.
    /// </summary>
    private void sss(string arg1, ButtonSettings s)
    {
      if (arg1 == "Undo")
        s.enabled = pos > 0;
      if (arg1 == "Redo")
        s.enabled = pos < history.Count;
    }

    private void onclick(string s)
    {
      // Undo steps pos back and then reverts that entry. Redo reapplies the entry at pos and then
      // advances, so the two stay symmetric.
      if (s == "Undo" && pos > 0)
      {
        pos--;
        history[pos].undo(triangulator);
      }
      if (s == "Redo" && pos < history.Count)
      {
        history[pos].redo(triangulator);
        pos++;
      }
      
      // Runs even if neither branch did anything.
      tin.dirtyplaylist = true;
      GlobalSingleton.updateAllViews();
    }

    /// <summary>
    /// Records a delete that has already been performed. Any undone entries after pos are discarded
    /// first, so a new edit ends the redo chain.
    /// </summary>
    internal void adddelete()
    {
      int remove = history.Count - pos;
      if(remove > 0)
        history.RemoveRange(pos, remove);
      // Captures mouseHooverTriangle as it is now, which is why OnMouseDown calls this before
      // clearing that field.
      history.Add(new delete(mouseHooverTriangle));
      pos = history.Count;
      tin.dirtyplaylist = true;
      GlobalSingleton.updateAllViews();
    }

    internal void addflip()
    {
      int remove = history.Count - pos;
      if (remove > 0)
        history.RemoveRange(pos, remove);
      history.Add(new flip(mouseClosestLine));
      pos = history.Count;
      tin.dirtyplaylist = true;
      GlobalSingleton.updateAllViews();
    }

    internal bool OnMouseDown(Alvetro.Common.MGeometry.Triangulator triangles)
    {
      switch (mode)
      {
        case modes.Delete_Triangle:
          if (mouseHooverTriangle != null)
          {
            triangles.deleteTriangle(mouseHooverTriangle);
            adddelete();
            mouseHooverTriangle = null;
            GlobalSingleton.DataModel.ProjectDirty = true;
            return true;
          }
          break;
        case modes.Flip_Line:

          if (mouseClosestLine != null)
          {
            // Only a flip that the triangulator reports as done is recorded.
            if (triangles.flipLine(mouseClosestLine))
            {
              addflip();
              mouseClosestLine = null;
              GlobalSingleton.DataModel.ProjectDirty = true;
              return true;
            }
          }
          break;
      }

      // Returns false when the click caused no edit.
      return false;
    }

    public enum modes
    {
      [FriendlyName("Reject")]
      Delete_Triangle,
      [FriendlyName("Flip")]
      Flip_Line
    }

    internal Alvetro.Common.MGeometry.Triangulator.tinTriangle getTriangle()
    {
      if (mode == modes.Delete_Triangle)
      {
        return mouseHooverTriangle;
      }
      return null;
    }

    internal Alvetro.Common.MGeometry.Triangulator.tinLine getLine()
    {
      if (mode == modes.Flip_Line)
      {
        return mouseClosestLine;
      }
      return null;
    }
  }
}
