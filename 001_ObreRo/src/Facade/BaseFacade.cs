using Acr.UserDialogs;
using Xamarin.Forms;

namespace ObreRo.Facade
{
	/// <summary>
	/// Shared UI feedback for facades; every call is marshalled to the main thread because these
	/// methods are invoked from async network callbacks.
	/// </summary>
	public class BaseFacade : IBasePageDelegate
	{
		/// <summary>
		/// Holds only the most recent progress dialog; a second ShowProgressDialog closes the one
		/// before it, so DismissDialog leaves none open.
		/// </summary>
		private IProgressDialog dialog;

		public BaseFacade()
		{

		}

		/// <summary>
		/// Disposing is the dismissal; a dialog already hidden is left alone.
		/// </summary>
		public void DismissDialog()
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				if (dialog != null)
				{
					if (dialog.IsShowing)
					{
						dialog.Dispose();
					}
				}
			});
		}

		/// <summary>
		/// The one-argument overload shows a toast, while the two-argument overload shows a modal
		/// dialog.
		/// </summary>
		public void ShowError(string errorMsg)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				ToastUtil.Show(errorMsg);
			});
		}

		public void ShowError(string title, string errorMsg)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				DialogUtil.ShowDialog(title, errorMsg);
			});
		}

		public void ShowProgressDialog(string message)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				dialog?.Dispose();
				dialog = DialogUtil.ShowProgress(message);
			});
		}

		public void ShowSuccess(string successMsg)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				ToastUtil.Show(successMsg);
			});
		}
	}
}
