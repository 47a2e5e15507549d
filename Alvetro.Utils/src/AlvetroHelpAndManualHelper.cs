/*
 * Links forms to topics in a compiled help file, so that F1 or the title-bar help button opens the
 * right page. Each entry holds a weak reference to its form, and the static list therefore never
 * keeps a closed form alive. When a form is registered again, its old entry is removed first. The
 * event handlers find the sender's entry and show the topic plus ".htm".
 */
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System;

namespace Alvetro.Utils {
  /// <summary>
  /// Support for Unit F1 and Button.Help based manual button
  /// </summary>
  public class AlvetroHelpAndManualHelper {
    public static void enableF1Help(Form f, string chmFile, string topic) {
      HelpEntry h = new HelpEntry();
      h.form = new WeakReference(f);
      h.topic = topic;
      h.chmFile = chmFile;
      f.HelpButtonClicked += new CancelEventHandler(f_HelpButtonClicked);
      f.HelpRequested += new HelpEventHandler(f_HelpRequested);

      // Removing this form's earlier entry before adding the new one keeps one entry per form, so
      // the latest topic wins.
      cleanupHelpEntries(f);

      helpEntries.Add(h);
    }
    private static void f_HelpRequested(object sender, HelpEventArgs hlpevent) {
      openHelp(sender);
    }
    private static void f_HelpButtonClicked(object sender, CancelEventArgs e) {
      openHelp(sender);
    }
    private static void openHelp(object sender) {
      cleanupHelpEntries();
      for (int i = 0; i < helpEntries.Count; i++) {
        HelpEntry h = helpEntries[i];
        Form f = h.form.Target as Form;
        if (f == sender) {
          // Topic "intro" opens page "intro.htm" in the given file.
          Help.ShowHelp(f, h.chmFile, h.topic + ".htm");
          return;
        }
      }
    }
    /// <summary>
    /// Removes null entries, entries whose form has been collected, and the given form's entry. The
    /// `i--` after RemoveAt makes the loop recheck the item that shifted into the same slot.
    /// </summary>
    private static void cleanupHelpEntries(Form formToRemove=null) {
      for (int i = 0; i < helpEntries.Count; i++) {
        if (helpEntries[i] == null) {
          helpEntries.RemoveAt(i--);
          continue;
        }
        Form f = helpEntries[i].form.Target as Form;
        if (f == null || f == formToRemove) {
          helpEntries.RemoveAt(i--);
          continue;
        }
      }
    }
    class HelpEntry {
      public WeakReference form;
      public string chmFile;
      public string topic;
    }
    private static List<HelpEntry> helpEntries = new List<HelpEntry>();
  }
}
