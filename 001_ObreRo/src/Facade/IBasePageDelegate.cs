namespace ObreRo.Facade
{
    /// <summary>UI feedback a facade gives: progress dialog, error toast or dialog, success toast.</summary>
    public interface IBasePageDelegate
    {
        void DismissDialog();
        void ShowError(string errorMsg);
        void ShowError(string title, string errorMsg);
        void ShowProgressDialog(string message);
        void ShowSuccess(string successMsg);
    }
}
