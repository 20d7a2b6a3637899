namespace NeatView.Misc
{
    /// <summary>A container, such as a tab, whose overlay shows the dialogs of what it holds.</summary>
    public interface ITabOverlay
    {
        Controls.SubDialogOverlay Overlay { get; }
    }

    /// <summary>What the error dialog asks of the app: friendly texts and sending the log.</summary>
    public interface IErrorMessageService
    {
        string GetFriendlyText(System.Exception exception);

        System.Threading.Tasks.Task SendLatestLog(string source);
    }

    /// <summary>A page of a wizard; NextPage is where it goes on.</summary>
    public interface IWizardPage
    {
        IWizardPage NextPage { get; set; }
    }
}
