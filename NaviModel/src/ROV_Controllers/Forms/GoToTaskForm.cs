/*
 * A small dialog that takes a task number from the user and passes it to the supplied callback.
 * Apply invokes the callback and then closes the dialog that ShowDialog opened.
 */
using System;

using SelroNor;
using static SelroNor.AutoControl;

namespace NaviModel.ROV_Controllers.Forms; 

/// <summary>
///     Pokes to move to a task
/// </summary>
internal class GoToTaskForm : AutoForm.Host {
    private AutoForm form;

    /* Action receiving the task index to go to */
    private readonly Action<int> GoToTask;
    private int numberOfTasks;
    private double taskNumber;
        
    public GoToTaskForm(Action<int> goToTask, int numberofTasks) {
        this.GoToTask = goToTask;
        this.numberOfTasks = numberofTasks;
    }
        
    private void OnCloseClick() {
        if (form == null) return;

        form.Close();
    }
        
    public void ExposeGui(Handler handler) {
        handler.Label("Number of Tasks: " + this.numberOfTasks);
        handler.DoubleButton("Task number:", ref taskNumber, "", 1, "Apply", this.OnClick);
        handler.Button("Close", this.OnCloseClick);
    }

    private void OnClick(int index) {
        // The entered value is truncated toward zero, so 3.7 goes to task 3. The button index is
        // ignored.
        GoToTask((int)taskNumber);
        
        OnCloseClick();
    }

    public void ShowDialog() {
        form = new AutoForm(this, "Go To Task", 300);
        form.ShowDialog("");
    }
}
