/*
 * Abstracts UI windows by string key. RegisterView takes key and type pairs, and ShowDialog and
 * ShowWindow take a key plus optional settings given as name and value pairs. ShowDialog returns a
 * nullable dialog result paired with an object.
 */
using System.Collections.Generic;
using System.Windows;

namespace Alvetro.Utils.WPF
{
    public interface IWindowService
    {
        System.Tuple<bool?, object> ShowDialog(string key, IEnumerable<KeyValuePair<string, object>> settings = null);
        void ShowWindow(string key, IEnumerable<KeyValuePair<string, object>> settings = null);
        string ShowFileDialog(string ext, string filter);
        void ShowMessageBox(string message, string caption, MessageBoxButton button, MessageBoxImage image);
        void ShowFileReadyMessage(string file, string caption, bool offerOpenTextEditor, bool offerOpenDefaultEditor);
        void RegisterView(params KeyValuePair<string, System.Type>[] pair);
    }

}
