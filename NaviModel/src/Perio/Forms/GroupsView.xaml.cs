/*
 * A WPF window that binds a UIGroupList through DataContext and fills it with four sample groups,
 * "Group 0" to "Group 3", in the states Ok, Disabled, Warning and Error. The button handler flips
 * each group: Ok becomes Warning and any other state becomes Ok. It also adds the fixed group g to
 * the list or removes it. s_onGroupsView opens a new window modally.
 */
using System.Linq;
using System.Windows;

namespace NaviModel.Perio.Forms
{
    /// <summary>
    /// Interaction logic for GroupsView.xaml
    /// </summary>
    public partial class GroupsView : Window
    {
        private UIGroupList Groups { get; set; }

        public static void s_onGroupsView(ENMSelectable.logWindowParams p)
        {
            GroupsView w = new();
            w.ShowDialog();
        }


        /// <summary>
        /// A single shared instance, so the toggle in Button_Click adds and removes this same
        /// object.
        /// </summary>
        UIGroup2 g = new() { Label = "Big MIJAV", State = ItemStateType.Ok };

        public GroupsView()
        {
            InitializeComponent();

            Groups = new UIGroupList();
            this.DataContext = Groups;

            int i = 0;
            // The post-increment yields labels 0 through 3 in order.
            Groups.GroupList.Add(new UIGroup2() { Label=$"Group {i++}", State = ItemStateType.Ok });
            Groups.GroupList.Add(new UIGroup2() { Label = $"Group {i++}", State = ItemStateType.Disabled});
            Groups.GroupList.Add(new UIGroup2() { Label = $"Group {i++}", State = ItemStateType.Warning});
            Groups.GroupList.Add(new UIGroup2() { Label = $"Group {i++}", State = ItemStateType.Error });
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var list = Groups.GroupList;

            foreach (var x in list)
            {
                if (x.State == ItemStateType.Ok)
                {
                    x.State = ItemStateType.Warning;
                }
                else
                {
                    x.State = ItemStateType.Ok;
                }
            }

            // Presence is checked by label, but removal uses the g instance itself.
            if (list.FirstOrDefault(x => x.Label == g.Label) != null)
            {
                list.Remove(g);
            }
            else
            {
                list.Add(g);
            }
        }
    }
}
