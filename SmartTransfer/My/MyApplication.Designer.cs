namespace SmartTransfer.My;

[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("MyTemplate", "8.0.0.0")]
internal class MyApplication : global::Microsoft.VisualBasic.ApplicationServices.WindowsFormsApplicationBase
{
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    public MyApplication()
        : base(global::Microsoft.VisualBasic.ApplicationServices.AuthenticationMode.Windows)
    {
        IsSingleInstance = false;
        EnableVisualStyles = true;
        SaveMySettingsOnExit = true;
        ShutdownStyle = global::Microsoft.VisualBasic.ApplicationServices.ShutdownMode.AfterMainFormCloses;
    }
    
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    protected override void OnCreateMainForm()
    {
        this.MainForm = global::SmartTransfer.MyProject.Forms.SmartTransfer;
    }
    
    [global::System.Diagnostics.DebuggerHiddenAttribute()]
    [global::System.STAThreadAttribute()]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static void Main(string[] Args)
    {
        try
        {
            global::System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(global::Microsoft.VisualBasic.ApplicationServices.WindowsFormsApplicationBase.UseCompatibleTextRendering);
        }
        finally
        {
        }
        global::SmartTransfer.MyProject.Application.Run(Args);
    }
}
