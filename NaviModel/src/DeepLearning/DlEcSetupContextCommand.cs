/*
 * Runs the dialog that links a deep learning classification model to an event collection and maps
 * the model's classes onto the collection's event types. Settings is the AutoForm host. ExposeGui
 * builds rows for the collection, server, model and input plus Add/Edit/Remove actions, and the
 * click handlers refresh shared state (EventCollection, _dlcon, Dlm, DlmStr, DlClasses,
 * _classStrings), mostly through InitClassMembers. Add and Edit open a DLAddEventType dialog whose
 * result becomes a DlEventType tag on a node of DlEventTree, and UpdateEventCollection writes that
 * tree back to the collection. Execute then reads Settings.Action to apply the tree and optionally
 * start a run.
 */
using SelroNor;
using Alvetro.Utils;
using NaviModel.Event;
using static NaviModel.ProjectTree.VideoManager;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System;

namespace NaviModel.DeepLearning
{
    class DlEcSetupContextCommand : Command
    {
        public DlEcSetupContextCommand.Settings settings;

        public DlEcSetupContextCommand(DlEcSetupContextCommand.Settings s) : base("DeeplearningSetup")
        {
            this.settings = s;
        }

        /// <summary>
        /// Acts only on Apply and ApplyAndRun. Both hand their work to
        /// GlobalSingleton.MF_BeginInvoke, which first writes the mapping tree back into the event
        /// collection. Any other action, including the default Cancel, changes nothing.
        /// </summary>
        public override void Execute()
        {
            switch (this.settings.Action)
            {
                case DlSetupAction.ApplyAndRun:
                    GlobalSingleton.MF_BeginInvoke(delegate
                    {
                        this.settings.DlEventTree.UpdateEventCollection();
                        // Runs after the update inside the same delegate, so the run is raised for
                        // the collection with the freshly written event types.
                        DeepLearningVisualEventer.OnDeepLearningRun(this.settings.EventCollection);
                    });
                    break;
                case DlSetupAction.Apply:
                    GlobalSingleton.MF_BeginInvoke(delegate
                    {
                        this.settings.DlEventTree.UpdateEventCollection();
                    });
                    break;                    
            }
        }

        public class Settings : AutoForm.Host
        {
            /// <summary>
            /// Shown in place of a server or model name when none is set. GetLabelModel also stores
            /// it into DlmStr, so later checks test for both an empty string and this marker.
            /// </summary>
            private const string NoneField = "<NONE>";
            private const int PopUpWindowWidth = 500;
            // text of extra display item if model was chosen but not received from server yet
            private const string ServerModel = "Server model";

            /// <summary>
            /// Each Show flag decides whether ExposeGui adds the matching row. ShowEventType also
            /// gates whether the Add/Edit/Remove buttons can become active.
            /// </summary>
            public bool ShowConnect { get; set; }
            public bool ShowModel { get; set; }
            public bool ShowCollection { get; set; }
            public bool ShowInput { get; set; }
            public bool ShowEventType { get; set; }

            /// <summary>
            /// Video picked through the Input row; in this class it only feeds GetLabelInput.
            /// </summary>
            private VideoType _v;
            /// <summary>
            /// Class hierarchy of the current model. InitClassMembers rebuilds it from
            /// Dlm.ClassTree, and the default setup in OnModelClick reads it.
            /// </summary>
            public TreeView DlClasses { get; set; } = new TreeView();
            public EventCollection EventCollection { get; set; }
            DeepLearningConnection _dlcon;
            public DeepLearningModel Dlm { get; set; }
            /// <summary>
            /// Flattened form of DlClasses, handed to the Add and Edit dialogs as the classes the
            /// user can choose from.
            /// </summary>
            private Dictionary<string, string> _classStrings;
            public string DlmStr { get; set; }
            public DlEventTypeTree DlEventTree;
            public DlSetupAction Action { get; set; } = DlSetupAction.Cancel;
            public List<ESelectable> SelectedMaterials;
            /// <summary>
            /// Visibility flags for the tree's menu buttons, passed to DLSetupEvents. Entries 0 and
            /// 1 follow UpdateMenuBtnsVisibility, and entry 2 stays true.
            /// </summary>
            private readonly bool[] _menuBtnsVisibility = { false, false, true };
            private TreeNode _selNode;
            private DLAddEventType.Settings _addSettings;
            /// <summary>
            /// Set after a server reconnect so the next ExposeGui rewrites the displayed model
            /// text. Cleared once the user picks a model.
            /// </summary>
            private bool _serverConnectedNeedUpdate;
            private AutoControl.Handler _form;

            /// <summary>
            /// Reads the model name stored in the collection and builds the full state only when a
            /// server is ready and a name exists; otherwise it creates a bare tree. Both branches
            /// leave DlEventTree set before the handlers below are attached. Connected() also fills
            /// _dlcon, which InitClassMembers needs to resolve Dlm.
            /// </summary>
            public Settings(EventCollection ec)
            {
                this.EventCollection = ec;
                this.DlmStr = DlHelper.GetDlModel(this.EventCollection);
                if (this.Connected() && this.DlmStr != string.Empty)
                {
                    this.InitClassMembers();
                }
                else
                {
                    this.DlEventTree = new DlEventTypeTree(this.EventCollection);
                }

                this.DlEventTree.TreeView.KeyDown += this.TvKeyDown;
                this.DlEventTree.TreeView.NodeMouseDoubleClick += this.TvOnNodeDblClk;
            }

            /// <summary>
            /// Rebuilds the tree, model and class lists from the current fields. With checkEc true
            /// it first re-reads DlmStr and Dlm from the collection, and empties the tree when the
            /// collection holds no model. With false it keeps the DlmStr and Dlm already set, which
            /// OnModelClick relies on right after the user picks a new model.
            /// </summary>
            private void InitClassMembers(bool checkEc = false)
            {
                if (checkEc)
                {
                    if (this.DlEventTree == null)
                    {
                        this.DlEventTree = new DlEventTypeTree(this.EventCollection);
                    }

                    this.DlmStr = DlHelper.GetDlModel(this.EventCollection);
                    this.Dlm = DeepLearningModel.GetModelWithStrRep(this.DlmStr);

                    // handle if no EC was chosen by user, clear everything
                    if (this.Dlm == null && this.DlmStr == string.Empty)
                    {
                        this.DlEventTree.TreeView.Nodes.Clear(); // remove previous event types
                    }
                }
                else
                {
                    if (this.DlEventTree == null)
                    {
                        this.DlEventTree = new DlEventTypeTree(this.EventCollection);
                    }
                }

                // if a model string is given, set up the tree with it
                if (!string.IsNullOrEmpty(this.DlmStr))
                {
                    // Passes the model name and collection to the tree before the class list is
                    // built.
                    this.DlEventTree.SetModel(this.DlmStr, this.EventCollection);
                }

                // Resolves the model object from its name only when an earlier Connected call
                // found a connection, since _dlcon is not refreshed here.
                if (this.Dlm == null && this.DlmStr != string.Empty & this._dlcon != null)
                {
                    this.Dlm = DeepLearningModel.GetModelWithStrRep(this.DlmStr);
                }

                if (this.Dlm != null)
                {
                    // Without a resolved model, DlClasses and _classStrings keep their previous
                    // values.
                    this.DlClasses = DlHelper.JsonStrToTreeView(this.Dlm.ClassTree);
                    this._classStrings = DlHelper.FlattenTreeView(this.DlClasses);

                    // Selects the first root node so ActiveBtns has a node to evaluate; an empty
                    // tree keeps no selection.
                    if (this.DlEventTree.TreeView.GetNodeCount(false) > 0)
                    {
                        this.DlEventTree.TreeView.SelectedNode = this.DlEventTree.TreeView.Nodes[0];
                    }
                }

                this.DlEventTree?.TreeView.ExpandAll();
            }

            /// <summary>
            /// Lays out the rows through the AutoControl handler and keeps it in _form, so
            /// OnModelClick and the server-model text update can reach the underlying controls.
            /// </summary>
            public void ExposeGui(AutoControl.Handler v)
            {
                _form = v;

                this.UpdateMenuBtnsVisibility();

                v.Section("Dependencies", false);

                if (this.ShowCollection)
                {
                    v.StringButtonsReadOnly(
                    "Event Collection",
                    new[]
                    {
                        "..."
                    },
                    this.GetLabelCollection,
                    this.OnCollectionClick
                    );
                }

                if (this.ShowConnect)
                {
                    v.StringButtonsReadOnly(
                        "NaviSuite Deep Learning Server",
                        new[]
                        {
                        "..."
                        },
                        this.GetLabelServer,
                        this.OnServerClick
                    );
                }

                if (this.ShowModel)
                {
                    v.StringButtonsReadOnly(
                        "Deep Learning Model",
                        new[]
                        {
                            "..."
                        },
                        this.GetLabelModel,
                        this.OnModelClick                        
                        );

                    // update display text from connected server to chosen client model
                    if (_serverConnectedNeedUpdate)
                    {
                        // Scans the form's direct controls for one showing the server-model text.
                        // It writes DlmStr into the control that follows it in tab order, which is
                        // that row's read-only text box.
                        foreach (Control control in ((Control)_form.f).Controls)
                        {
                            if (control.Text == ServerModel) 
                            {
                                // next control is readonly textbox, so displayed model string can be updated
                                Control textControl = ((Control)_form.f).GetNextControl(control, true);
                                if (textControl != null)
                                {
                                    textControl.Text = this.DlmStr;
                                } 
                            }
                        }
                    }
                }

                if (this.ShowInput)
                {
                    v.StringButtonsReadOnly(
                        "Input",
                        new[]
                        {
                            "..."
                        },
                        this.GetLabelInput,
                        this.OnInputClick
                        );
                }

                bool[] active = { false, false, false };
                // Buttons stay disabled unless event types are shown, a collection and a
                // connection exist, and a real model name is set; then ActiveBtns picks them from
                // the selected node. Example: with a model chosen and an event-type node selected,
                // active becomes {true,false,false}, enabling only Add.
                if (this.ShowEventType && this.EventCollection != null &&
                    this._dlcon != null && this.DlmStr != string.Empty && this.DlmStr != NoneField)
                {
                    active = ActiveBtns(this.DlEventTree.TreeView.SelectedNode);
                }

                v.Section("Mapping Objects to Event Types", false);
                v.Buttons("Actions",
                         new[]
                         {
                             "Add",
                             "Edit",
                             "Remove"
                         },
                         this.EventAction,
                         active, 
                         true);

                // Hands the mapping tree and the menu flags computed at the top of this method to
                // the form.
                v.DLSetupEvents(this.DlEventTree.TreeView, this._menuBtnsVisibility);
            }

            private void OnCollectionClick(int index)
            {
                EventCollection result = GlobalSingleton.DataModel
                    .getSelectableFromUser<EventCollection>(
                        "Select Event Collection",
                        GlobalSingleton.MF,
                        null
                    );

                // A cancelled picker returns null and keeps the current collection; otherwise
                // everything is rebuilt from the new one.
                if (result == null) return;
                this.EventCollection = result;
                this.InitClassMembers(true);
            }

            private string GetLabelCollection()
            {
                if (this.EventCollection != null)
                {
                    return this.EventCollection.GetLabel();
                }

                return "<Select Collection>";
            }

            /// <summary>
            /// Aborts the setup in progress before starting a new connection job. It then re-reads
            /// the model data from the collection and flags the model row text for replacement on
            /// the next layout.
            /// </summary>
            private void OnServerClick(int index)
            {
                this.DlEventTree.AbortCurrentSetup();
                DeepLearningConnection.NewDeepLearningConnectionJob(true);
                this.InitClassMembers(true);
                this._serverConnectedNeedUpdate = true;
            }

            private string GetLabelServer()
            {
                if (this.Connected())
                {
                    return this._dlcon.ToString();
                }

                return NoneField;
            }

            /// <summary>
            /// Requires a ready server, then lets the user pick a classification model. Cancelling
            /// the picker returns null and changes nothing.
            /// </summary>
            private void OnModelClick(int index)
            {
                if (!this.Connected())
                {
                    EMessageBox.ShowError("Please connect to a Deeplearning server to choose a model.", "No Connection to Deeplearning Server");
                    return;
                }
                Dlm = DeepLearningModel.UserChooseModel("classification");

                // update display of previous selected model
                if (Dlm != null)
                {
                    this._serverConnectedNeedUpdate = false;

                    // change display of model name in GUI
                    string tmpModelStr = this.DlmStr; // for comparison of prev and current model
                    // The previous name is kept in tmpModelStr so the branches below can tell a
                    // new model from a reselected one.
                    this.DlmStr = this.Dlm.ToString();

                    //Need user selection if no event types are defined in eventcollection
                    if(this.EventCollection != null && this.EventCollection.GetChildElements().Count < 1)
                    {
                        // With an empty collection the user chooses. Yes (0) builds the default
                        // mapping from the model's classes and writes it back, and No (1) keeps
                        // the tree as it is. Any other answer aborts the setup and closes the
                        // parent form.
                        GlobalSingleton.MF_Invoke(delegate
                        {
                            int n = EMessageBox.ShowWarning("No event types in event collection. Do you want to use the default setup?", "No event types", "Yes|No|Abort");
                            if (n == 0)
                            {
                                GlobalSingleton.MF_BeginInvoke(delegate
                                {
                                    // InitClassMembers runs first so DlClasses holds the new
                                    // model's classes before DefaultSetup uses them.
                                    this.InitClassMembers();
                                    this.DlEventTree.DefaultSetup(this.DlClasses, this.SelectedMaterials);
                                    this.DlEventTree.DefaultSetup();
                                    this.DlEventTree.UpdateEventCollection();
                                });

                                this.DlEventTree.TreeView.ExpandAll();
                            }
                            else if (n == 1)
                            {
                                // do nothing
                            }
                            else
                            {
                                this.DlEventTree.AbortCurrentSetup();
                                ((ContainerControl)this._form.f).ParentForm.Close();
                            }
                        });
                    }
                    else if (tmpModelStr != this.DlmStr)
                    {
                        // A different model invalidates the current mapping, so it is aborted and
                        // rebuilt while keeping the newly chosen Dlm and DlmStr.
                        this.DlEventTree.AbortCurrentSetup();
                        this.InitClassMembers();
                    }
                    else
                    {
                        // Same model as before: everything is re-read from the collection.
                        this.InitClassMembers(true);
                    }
                }
            }

            private string GetLabelModel()
            {
                // Returns the model name only when both a name and a resolved model exist;
                // otherwise it stores and returns "<NONE>". Example: DlmStr "m1" with Dlm null
                // yields "<NONE>", and DlmStr becomes "<NONE>", which turns off the tree's key and
                // double-click handlers.
                string result = (DlmStr != string.Empty && this.Dlm != null) ? this.DlmStr : NoneField;
                this.DlmStr = result;
                return result;
            }

            private void OnInputClick(int index)
            {
                VideoType result = GlobalSingleton.DataModel
                    .getSelectableFromUser<VideoType>(
                        "Select Video",
                        GlobalSingleton.MF,
                        null
                    );

                // Cancelling the picker keeps the previous video.
                if (result == null) return;
                this._v = result;
            }

            private string GetLabelInput()
            {
                if (this._v != null)
                {
                    return this._v.GetLabel();
                }

                return "<Select Video>";
            }

            /// <summary>
            /// id is the position in the Add/Edit/Remove button row, and other ids are ignored. The
            /// selected node is captured before dispatch and passed on as the target.
            /// </summary>
            private void EventAction(int id)
            {
                this._selNode = this.DlEventTree.TreeView.SelectedNode;
                switch (id)
                {
                    case 0:
                        this.AddBtnClick(this._selNode);
                        break;
                    case 1:
                        this.EditBtnClick(this._selNode);
                        break;
                    case 2:
                        this.RemoveBtnClick(this._selNode);
                        break;
                }
            }

            private void AddBtnClick(TreeNode tn)
            {
                bool valid = false;
                // Starts with no preset class or triggers and with threshold 0.5, interval 0.2 and
                // window 7, matching DlEventType's defaults. The title uses TreeNode.ToString(),
                // which gives "TreeNode: " plus the text, so the second piece after splitting on
                // ':' turns "TreeNode: Fault" into "Fault".
                this._addSettings = new DLAddEventType.Settings(this._classStrings, null, null, null, DlContext.AddEvent, 0.5, 0.2, 7);
                // filter setup form
                AutoForm addForm = new AutoForm(this._addSettings, "Map Object to Event Type '" + tn.ToString().Split(':')[1].Trim() + "'", PopUpWindowWidth)
                {
                    StartPosition = FormStartPosition.CenterScreen
                };
                addForm.HideResetButton();

                // Shows the same dialog again after each warning so the user can correct the
                // input. The loop ends on a valid mapping or when the dialog is closed without
                // confirming.
                while (!valid)
                {
                    bool result = addForm.ShowDialog(GlobalSingleton.MF);
                    if (result)
                    {
                        if (String.IsNullOrEmpty(this._addSettings.ChosenDlClass)) // nothing chosen in DL class tree view
                        {
                            EMessageBox.ShowWarning("No DeepLearning class chosen", "Warning");
                        }
                        else if(ToHashSet(this._addSettings.TriggerOptions).Count == 0) // no checkboxes were checked
                        {
                            EMessageBox.ShowWarning("No edges chosen for class", "Warning");
                        }
                        else
                        {
                            // set first check item(posmid) high for default
                            bool[] triggerOptions = this._addSettings.TriggerOptions.Length != 0
                                ? this._addSettings.TriggerOptions
                                : new[] { true, false, false, false };

                            // The new class node becomes a child of the selected event-type node.
                            // The tree is then written back, sorted and expanded, and the parent
                            // is selected again.
                            TreeNode newNode = new TreeNode(this._addSettings.ChosenDlClass)
                            {
                                Tag = new DlEventType
                                {
                                    TreeType = DlTreeType.dlClassType,
                                    DlClassName = this._addSettings.ChosenDlClass,
                                    DlClassId = this._addSettings.ChosenDlClassId,
                                    Triggers = ToHashSet(triggerOptions),
                                    ConfidenceThreshold = this._addSettings.ConfidenceThreshold,
                                    SpatialFrameInterval = this._addSettings.SpatialFrameInterval,
                                    SmoothingWindowSize = this._addSettings.SmoothingWindowSize
                                }
                            };

                            this.DlEventTree.AddSubNode(tn, newNode);
                            this.DlEventTree.UpdateEventCollection();
                            this.DlEventTree.TreeView.Sort();
                            this.DlEventTree.TreeView.ExpandAll();
                            tn.EnsureVisible();
                            this.DlEventTree.TreeView.SelectedNode = tn;
                            valid = true;
                        }
                    }
                    if (!result) // closed form
                    {
                        valid = true;
                    }
                }
            }

            /// <summary>
            /// Prefills the dialog from the node's DlEventType values, falling back to the same
            /// defaults as Add when the tag holds none.
            /// </summary>
            private void EditBtnClick(TreeNode treeNode)
            {
                HashSet<DlTrigger> setTriggers = null;
                string setClassName = string.Empty;
                string setClassId = string.Empty;
                double setConfidenceThreshold = 0.5;
                double setSpatialFrameInterval = 0.2;
                int setSmoothingWindowSize = 7;
                if (treeNode.Tag is DlEventType evt)
                {
                    setTriggers = evt.Triggers;
                    setClassName = evt.DlClassName;
                    setClassId = evt.DlClassId;
                    setConfidenceThreshold = evt.ConfidenceThreshold;
                    setSpatialFrameInterval = evt.SpatialFrameInterval;
                    setSmoothingWindowSize = evt.SmoothingWindowSize;
                }
                this._addSettings = new DLAddEventType.Settings(this._classStrings, setTriggers, setClassName, setClassId, DlContext.EditEvent, setConfidenceThreshold, setSpatialFrameInterval, setSmoothingWindowSize)
                {
                    ChosenDlClass = ((DlEventType)treeNode.Tag).DlClassName
                };

                bool valid = false;

                // Unlike Add, a fresh form is built on every pass, while the same settings object
                // carries the user's last input into it.
                while (!valid)
                {
                    // filter setup form
                    AutoForm editForm = new AutoForm(this._addSettings, "Edit Class: " + treeNode.ToString().Split(':')[1], PopUpWindowWidth)
                    {
                        StartPosition = FormStartPosition.CenterScreen
                    };
                    editForm.HideResetButton();

                    bool result = editForm.ShowDialog(GlobalSingleton.MF);
                    if (result)
                    {
                        if (string.IsNullOrEmpty(this._addSettings.ChosenDlClass))
                        {
                            EMessageBox.ShowWarning("No DeepLearning class chosen", "Warning");
                        }
                        else 
                        {
                            // An empty trigger array keeps the node's existing triggers; otherwise
                            // the checked boxes replace them.
                            HashSet<DlTrigger> triggers = this._addSettings.TriggerOptions.Length != 0
                            ? ToHashSet(this._addSettings.TriggerOptions)
                            : setTriggers;

                            DlEventType editClass = new DlEventType(DlTreeType.dlClassType, this._addSettings.ChosenDlClass, this._addSettings.ConfidenceThreshold, this._addSettings.SpatialFrameInterval, this._addSettings.SmoothingWindowSize, this._addSettings.ChosenDlClassId, triggers);
                            // MaterialGuid is not edited in the dialog, so it is copied from the
                            // old tag instead of starting as an empty Guid.
                            if (treeNode.Tag is DlEventType oldClass)
                            {
                                editClass.MaterialGuid = oldClass.MaterialGuid;
                            }

                            // Replaces the node's data, then sorts, expands and writes the tree
                            // back to the collection before selecting the edited node again.
                            this.DlEventTree.EditSubNode(treeNode, editClass);
                            this.DlEventTree.TreeView.Sort();
                            this.DlEventTree.TreeView.ExpandAll();
                            this.DlEventTree.UpdateEventCollection();
                            treeNode.EnsureVisible();
                            this.DlEventTree.TreeView.SelectedNode = treeNode;
                            valid = true;
                        }
                    }
                    if (!result) // closed form
                    {
                        valid = true;
                    }
                }
            }

            /// <summary>
            /// Removes the node only after the user confirms with Yes.
            /// </summary>
            private void RemoveBtnClick(TreeNode tn)
            {
                if (EMessageBox.Show("Sure you want to remove \n\n\"" + tn.Text + "\"?", "Remove", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    this.DlEventTree.RemoveSubNode(tn);
                }
            }

            /// <summary>
            /// converts an array to a hashset
            /// </summary>
            private static HashSet<DlTrigger> ToHashSet(bool[] checkItems)
            {
                // Maps checkbox positions to edges: 0 is PosMid, 1 NegMid, 2 Start and 3 Stop, and
                // later positions are ignored. Set equality comes from DlTriggerEqualityComparer.
                // Example: {false,true,false,true} gives {NegMid, Stop}.
                HashSet<DlTrigger> triggers = new HashSet<DlTrigger>(new DlTriggerEqualityComparer());

                for (int i = 0; i < checkItems.Length; i++)
                {
                    if (checkItems[i])
                    {
                        switch (i)
                        {
                            case 0:
                                triggers.Add(new DlTrigger(DlEdge.PosMid));
                                break;
                            case 1:
                                triggers.Add(new DlTrigger(DlEdge.NegMid));
                                break;
                            case 2:
                                triggers.Add(new DlTrigger(DlEdge.Start));
                                break;
                            case 3:
                                triggers.Add(new DlTrigger(DlEdge.Stop));
                                break;
                        }
                    }
                }

                // No checked box still yields one trigger: {false,false,false,false} or an empty
                // array gives {PosMid}.
                if (triggers.Count == 0)
                {
                    triggers.Add(new DlTrigger(DlEdge.PosMid));
                }

                return triggers;
            }

            /// <summary>
            /// Enables the buttons in the order Add, Edit, Remove. Without a selection none are on,
            /// an event-type node enables only Add, and any other node enables Edit and Remove. The
            /// tag is cast directly, so it must be a DlEventType.
            /// </summary>
            private static bool[] ActiveBtns(TreeNode selectedNode)
            {
                if (selectedNode == null) // nothing chosen
                {
                    return new[]
                    {
                    false,
                    false,
                    false
                };
                }
                if (((DlEventType)selectedNode.Tag).TreeType == DlTreeType.eventType) // eventtype chosen
                {
                    return new[]
                    {
                        true,
                        false,
                        false
                    };
                }

                return new[]
                {
                            false,
                            true,
                            true
                        };
            }

            /// <summary>
            /// Asks for a ready connection on every call and stores the result in _dlcon, which
            /// other members later test for null.
            /// </summary>
            private bool Connected()
            {
                this._dlcon = DeepLearningConnection.GetReadyConnection();
                return (this._dlcon != null);
            }

            /// <summary>
            /// Enables the root add and preview buttons only when a collection, a tree and a
            /// non-empty model name are all present.
            /// </summary>
            private void UpdateMenuBtnsVisibility()
            {
                if (this.EventCollection != null && this.DlEventTree != null && this.DlmStr != string.Empty)
                {
                    this._menuBtnsVisibility[0] = true; // show root add node btn
                    this._menuBtnsVisibility[1] = true; // show previous/preview btn
                }
                else
                {
                    this._menuBtnsVisibility[0] = false;
                    this._menuBtnsVisibility[1] = false;
                }
            }

            /// <summary>
            /// Pressing Enter / Delete (bound to selected node) 
            /// </summary>
            private void TvKeyDown(object sender, KeyEventArgs e)
            {
                // Keys act only once a real model is chosen. Return adds under an event-type node
                // or edits a class node, and Delete removes a class node; other keys and node
                // types do nothing.
                if (!string.IsNullOrEmpty(this.DlmStr) && this.DlmStr != NoneField)
                {
                    if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Delete)
                    {
                        TreeView tv = sender as TreeView;

                        if (tv != null)
                        {
                            TreeNode selNode = tv.SelectedNode;
                            DlEventType selNodeTag = selNode?.Tag as DlEventType;

                            if (selNodeTag != null)
                            {
                                if (e.KeyCode == Keys.Return)
                                {
                                    if (selNodeTag.TreeType == DlTreeType.eventType)
                                    {
                                        this.AddBtnClick(selNode);
                                    }

                                    if (selNodeTag.TreeType == DlTreeType.dlClassType)
                                    {
                                        this.EditBtnClick(selNode);
                                    }
                                }

                                if (e.KeyCode == Keys.Delete && selNodeTag.TreeType == DlTreeType.dlClassType)
                                {
                                    this.RemoveBtnClick(selNode);
                                }
                            }
                        }
                    }
                }
            }

            // mouse doubleklick bound to datamodel/ec
            public void TvOnNodeDblClk(object sender, TreeNodeMouseClickEventArgs e)
            {
                // dbl-clk should only trigger if a model is selected
                if (!string.IsNullOrEmpty(this.DlmStr) && this.DlmStr != NoneField)
                {
                    // Double-click mirrors Return: event-type nodes open Add and class nodes open
                    // Edit. Nodes without a DlEventType tag are ignored.
                    DlEventType tag = e.Node?.Tag as DlEventType;
                    if (tag != null)
                    {
                        if (tag.TreeType == DlTreeType.eventType)
                        {
                            this.AddBtnClick(e.Node);
                        }

                        if (tag.TreeType == DlTreeType.dlClassType)
                        {
                            this.EditBtnClick(e.Node);
                        }
                    }
                }
            }
        }
    }
}
