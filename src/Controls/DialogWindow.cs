/*
 * Dialog window that fades in on load and fades out before closing, centred on the main window
 * when that window is visible. Every close request passes through FadeOutAndClose, whether it
 * comes from Escape, a default button, a CancelButton, Close(bool) or the system. A flag lets the
 * second, real close through once the fade ends, and the chosen result is copied into DialogResult
 * as the window closes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SolsaVels.Profiler.Client.Views;

namespace SolsaVels.Profiler.Client.Controls
{
	public class DialogWindow : ChromelessWindow, IDialogWindow, IDisposable
	{
		private readonly Duration _fadeDuration;
		private bool _isActualClose;
		private UIElement _titleBar;
		private bool? _dialogResult;
		private bool wasWindowShown;

		static DialogWindow()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogWindow), new FrameworkPropertyMetadata(typeof(DialogWindow)));
		}

		public DialogWindow()
		{
			_fadeDuration = new Duration(TimeSpan.FromSeconds(0.25));
			wasWindowShown = false;
			ShowInTaskbar = false;

			// Owner and centring are set only when a different main window is already visible;
			// otherwise the dialog opens unowned at its default location.
			if (this != Application.Current.MainWindow && Application.Current.MainWindow.IsVisible)
			{
				Owner = Application.Current.MainWindow;
				WindowStartupLocation = WindowStartupLocation.CenterOwner;
			}

			Loaded += DialogBoxLoaded;
			PreviewKeyUp += (s, e) =>
			{
				if (e.Key == Key.Escape)
					Close(false);
			};
		}

		public bool AllowMaximize { get; set; }

		public void Close(bool dialogResult)
		{
			_dialogResult = dialogResult;
			FadeOutAndClose();
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			_titleBar = Template.FindName("TitleBar", this) as UIElement;
			if (_titleBar != null)
				_titleBar.MouseLeftButtonDown += TitleBar_MouseLeftButtonDown;

			if (AllowMaximize)
			{
				var toggleButton = Template.FindName("ToggleWindowButton", this) as Button;
				if (toggleButton != null)
				{
					toggleButton.Visibility = Visibility.Visible;
					toggleButton.Click += (s, e) => ToggleWindowState();
				}
			}
		}

		private void DialogBoxLoaded(object sender, RoutedEventArgs e)
		{
			wasWindowShown = true;
			AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(Button_Click));

			var animation = new DoubleAnimation(0d, 1d, _fadeDuration);
			Storyboard.SetTarget(animation, this);
			Storyboard.SetTargetProperty(animation, new PropertyPath("Opacity"));

			var storyboard = new Storyboard { Duration = _fadeDuration };
			storyboard.Children.Add(animation);
			storyboard.Completed += (s, args) => storyboard.Stop();
			storyboard.Begin();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			var button = e.OriginalSource as Button;
			// Click events bubble up from any button in the window, so any IsDefault button closes
			// the dialog with true.
			if (button != null && button.IsDefault)
				Close(true);
			else if (button is CancelButton)
				Close(false);
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// First pass: a close from outside is cancelled and replaced by the fade.
			// FadeOutAndClose sets _isActualClose, so the Close it issues after the fade is
			// allowed through.
			if (!_isActualClose)
			{
				FadeOutAndClose();
				e.Cancel = true;
			}

			try
			{
				// DialogResult is assigned only for a window that was loaded, and only when the
				// value differs. WPF throws when it is set on a window not shown with ShowDialog,
				// and the empty catch absorbs that.
				if (wasWindowShown && DialogResult != _dialogResult)
					DialogResult = _dialogResult;
			}
			catch
			{
			}

			base.OnClosing(e);
		}

		private void FadeOutAndClose()
		{
			var animation = new DoubleAnimation(1d, 0d, _fadeDuration);
			Storyboard.SetTarget(animation, this);
			Storyboard.SetTargetProperty(animation, new PropertyPath("Opacity"));

			var storyboard = new Storyboard { Duration = _fadeDuration };
			storyboard.Children.Add(animation);
			storyboard.Completed += (s, e) =>
			{
				storyboard.Stop();
				Close();
				// The flag is reset after Close returns, so if another handler cancelled the
				// close, a later close fades again.
				_isActualClose = false;
			};

			_isActualClose = true;
			// SnapshotAndReplace replaces a fade-in that is still running, so closing mid-fade
			// starts from the current opacity.
			storyboard.Begin(this, HandoffBehavior.SnapshotAndReplace);
		}

		private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DragMove();
			if (e.ClickCount == 2)
				OnDoubleClickTitleBar();
		}

		protected virtual void OnDoubleClickTitleBar()
		{
			if (!AllowMaximize)
				return;
			ToggleWindowState();
		}

		public void Dispose()
		{
			base.Close();
		}
	}
}
