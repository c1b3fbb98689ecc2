/*
 * Hosts a script editor control and hands data and save actions to a presenter. The object builder
 * creates the presenter and sets it through the Presenter property, which links it back to this
 * view. OnLoad then gets the target script, logs and device list from the presenter and routes
 * saves back to it. The presenter must be set before load, because OnLoad uses it directly.
 */
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.ObjectBuilder;
using Cyvira.Devices.Common.Events;
using Cyvira.Devices;
using Cyvira.Scripting;
using FlowVision.Infrastructure.Interface.ViewItems;

namespace FlowVision.ScriptingModule
{
    [SmartPartAttribute]
    public class NewScriptView : UserControl, INewScriptView, ISmartPartInfoProvider
    {
        private Script _Script;

        public Script Script
        {
            get { return _Script; }
            set { _Script = value; }
        }

        NewScriptViewPresenter _presenter;

        private System.ComponentModel.IContainer components;
        private Cyvira.Winforms.ScriptControls.ScriptControl scriptControl1;

        public NewScriptView()
        {
            InitializeComponent();
        }

        protected override void OnLoad(System.EventArgs e)
        {
            Script = _presenter.GetTargetScript();
            if (Script == null)
            {
                // If the presenter has no target script, a new empty Script is edited instead.
                Script = new Script();
            }

            scriptControl1.Script = Script;
            scriptControl1.Logs = _presenter.GetLogs();
            scriptControl1.Devices = _presenter.GetDeviceList();
            // The handler reads Script when a save fires, so it saves whatever script the view
            // holds at that time, along with the owning form.
            scriptControl1.OnScriptSaved += (sender, args) => _presenter.SaveScript(Script, this.FindForm());

            // This is called only after the control is fully populated.
            this._presenter.OnViewReady();
            base.OnLoad(e);
        }

        public ISmartPartInfo GetSmartPartInfo(System.Type smartPartInfoType)
        {
            return (_presenter.GetSmartPartInfo(smartPartInfoType));
        }
        [CreateNew]
        public NewScriptViewPresenter Presenter
        {
            set
            {
                this._presenter = value;
                this._presenter.View = this;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The view disposes its presenter, so the presenter's lifetime ends with the
                // view's.
                if (_presenter != null) _presenter.Dispose();
                if (components != null) components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.scriptControl1 = new Cyvira.Winforms.ScriptControls.ScriptControl();
            this.SuspendLayout();
            // 
            // scriptControl1
            // 
            this.scriptControl1.AutoSize = true;
            this.scriptControl1.BackColor = System.Drawing.SystemColors.Control;
            this.scriptControl1.Devices = null;
            this.scriptControl1.Location = new System.Drawing.Point(3, 3);
            this.scriptControl1.Logs = null;
            this.scriptControl1.Name = "scriptControl1";
            this.scriptControl1.Script = null;
            this.scriptControl1.Size = new System.Drawing.Size(532, 577);
            this.scriptControl1.TabIndex = 5;
            // 
            // NewScriptView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.scriptControl1);
            this.Name = "NewScriptView";
            this.Size = new System.Drawing.Size(538, 583);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
