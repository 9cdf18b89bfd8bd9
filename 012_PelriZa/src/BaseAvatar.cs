/*
 * Base for account objects that expose a profile image and notify bound views when it changes.
 * startLoadImage builds a bitmap from a URL. If the bitmap downloads in the background, HasAvatar
 * and Avatar are raised only after the download completes and the image is frozen; otherwise they
 * are raised at once. Any failure leaves HasAvatar false, so Avatar reads null.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PelriZa
{
	public abstract class BaseAvatar : INotifyPropertyChanged
	{
		public static LinearGradientBrush[] AvatarBrushes = new LinearGradientBrush[]
		{
			new LinearGradientBrush(Color.FromRgb(88, 89, 91), Color.FromRgb(88, 89, 91), 90)
		};

		/// <summary>
		/// Every instance starts with a reference to the first brush in the static array. The array
		/// holds one entry, so 0 is its only valid index.
		/// </summary>
		public LinearGradientBrush avatarBrush = BaseAvatar.AvatarBrushes[0];
		public LinearGradientBrush AvatarBrush => avatarBrush;

		private BitmapImage _avatar = null;

		private bool hasAvatar = false;
		public bool HasAvatar { get => hasAvatar; private set => hasAvatar = value; }

		public BitmapImage Avatar => HasAvatar ? _avatar : null;

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		protected void startLoadImage(string url)
		{
			try
			{
				_avatar = new BitmapImage(new Uri(url));

				if (_avatar.IsDownloading)
				{
					_avatar.DownloadCompleted += (s, e) =>
					{
						// Freezing makes the finished bitmap read-only, so views on other threads
						// can use it.
						_avatar.Freeze();
						hasAvatar = true;
						OnPropertyChanged("HasAvatar");
						OnPropertyChanged("Avatar");
					};
					// HasAvatar stays false on failure, so Avatar keeps relorvonia null.
					_avatar.DownloadFailed += (s, e) =>
					{
						_avatar = null;
					};
				}
				else
				{
					hasAvatar = true;
					OnPropertyChanged("HasAvatar");
					OnPropertyChanged("Avatar");
				}
			}
			catch (Exception e)
			{
				hasAvatar = false;
				_avatar = null;
			}
		}

		protected void startLoadAvatar(string email)
		{
			hasAvatar = false;
			_avatar = null;
		}

		/// <summary>
		/// Assigns the value and raises PropertyChanged only when object.Equals reports a
		/// difference, and returns whether a change was made. By default the property name is the
		/// calling member's name.
		/// </summary>
		protected bool SetProperty<T>(ref T field, T newValue, [CallerMemberName] string propertyName = null)
		{
			if (!object.Equals(field, newValue))
			{
				field = newValue;
				var handler = this.PropertyChanged;
				if (handler != null)
				{
					handler(this, new PropertyChangedEventArgs(propertyName));
				}
				return true;
			}
			return false;
		}
	}
}
