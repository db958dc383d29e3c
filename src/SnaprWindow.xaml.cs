/*
 * Lets the user drag a rectangle across the window, then hides it, copies that screen region into
 * a temporary image file and passes the file to the image host for upload. The mouse-down, move
 * and up handlers share the mouseDown flag and the anchor point mouseDownPos, and the move handler
 * only resizes the box while the flag is set. When the window becomes visible it checks the host
 * login and hides itself again if login fails.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Lantavel.EpicSnapr.Backend;

namespace Lantavel.EpicSnapr
{
	public partial class SnaprWindow
	{
		// variables for rubber band selections
		bool mouseDown = false;
		System.Windows.Point mouseDownPos;
		
		// image host backend class
		EpicImageHost imageHost;
		
		// Sound player used to play the capture complete sound
		public SoundPlayer mp;
		
		public SnaprWindow()
		{
			InitializeComponent();
			// initialize the image host.
			imageHost = new EpicImageHost();
			mp = new SoundPlayer(Properties.Resources.SND_COMPLETE);
		}

		private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
		{
			mouseDown = true;
			mouseDownPos = e.GetPosition(mainGrid);
			// Capturing the mouse keeps move and release events coming to the grid even when the
			// pointer leaves it.
			mainGrid.CaptureMouse();

			// reset the selection box properties
			Canvas.SetLeft(selectionBox, mouseDownPos.X);
			Canvas.SetTop(selectionBox, mouseDownPos.Y);
			selectionBox.Width = 0;
			selectionBox.Height = 0;	
			selectionBox.Visibility = Visibility.Visible;	
		}

		private void Grid_MouseUp(object sender, MouseButtonEventArgs e)
		{
			// size and position of the selected region, turned from grid units into screen pixels,
			// which takes in the display scaling and where the window stands on the screen
			var box = new Rect(Canvas.GetLeft(selectionBox), Canvas.GetTop(selectionBox), selectionBox.ActualWidth, selectionBox.ActualHeight);
			var topLeft = mainGrid.PointToScreen(box.TopLeft);
			var bottomRight = mainGrid.PointToScreen(box.BottomRight);
			// Both corners are converted to screen pixels before subtracting, so the result
			// follows display scaling; for example, corners at 100 and 299.6 give 200 + 1 = 201
			// pixels.
			var width = (int)Math.Round(bottomRight.X - topLeft.X) + 1;
			var height = (int)Math.Round(bottomRight.Y - topLeft.Y) + 1;
			
			var left = (int)Math.Round(topLeft.X);
			var top = (int)Math.Round(topLeft.Y);
			
			mouseDown = false;
			mainGrid.ReleaseMouseCapture();
			
			// reset the selection box
			selectionBox.Visibility = Visibility.Collapsed;
			selectionBox.Width = 0;
			selectionBox.Height = 0;
			
			Canvas.SetTop(selectionBox, 0);
			Canvas.SetLeft(selectionBox, 0);
			
			// catch null references etc.
			try
			{
				Hide();
				
				string imageType = Properties.Settings.Default.ImageType.ToLower();
				// GetTempFileName creates an empty file, so OpenOrCreate below opens it rather
				// than creating it.
				var temporaryFile = Path.GetTempFileName();
				
				using (var image = new Bitmap(width, height))
				{
					using (var graphics = Graphics.FromImage(image))
					{
						using (var stream = new FileStream(temporaryFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
						{
							graphics.CopyFromScreen(left, top, 0, 0, new System.Drawing.Size(width, height));

							// This compares the raw setting case-sensitively, unlike the
							// lowercased imageType, so any value other than exactly "PNG" or
							// "JPEG" is saved as GIF.
							if (Properties.Settings.Default.ImageType == "PNG")
								image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
							else if (Properties.Settings.Default.ImageType == "JPEG")
								image.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
							else
								image.Save(stream, System.Drawing.Imaging.ImageFormat.Gif);
						}
					}
				}
				
				// The upload runs after the using blocks have disposed the stream, so the file is
				// complete and closed by then.
				imageHost.UploadImage(temporaryFile, imageType, this);
			}
			catch (Exception ex)
			{
				var exWindow = new ExceptionWindow(ex);
				exWindow.ShowDialog();
			}
		}

		private void Grid_MouseMove(object sender, MouseEventArgs e)
		{
			// selectionbox resizing
			if (mouseDown)
			{
				var mousePos = e.GetPosition(mainGrid);
				
				// The anchor stays fixed, and the box grows toward whichever side the pointer is
				// on; a press at X=50 and pointer at 20 give Left 20 and Width 30.
				if (mouseDownPos.X < mousePos.X)
				{
					Canvas.SetLeft(selectionBox, mouseDownPos.X);
					selectionBox.Width = mousePos.X - mouseDownPos.X;
				}
				else
				{
					Canvas.SetLeft(selectionBox, mousePos.X);
					selectionBox.Width = mouseDownPos.X - mousePos.X;
				}
				
				if (mouseDownPos.Y < mousePos.Y)
				{
					Canvas.SetTop(selectionBox, mouseDownPos.Y);
					selectionBox.Height = mousePos.Y - mouseDownPos.Y;
				}
				else
				{
					Canvas.SetTop(selectionBox, mousePos.Y);
					selectionBox.Height = mouseDownPos.Y - mousePos.Y;
				}
			}
		}

		private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// check the login
			if (IsVisible)
			{
				if (!imageHost.IsLoggedIn)
					if (!imageHost.Login())
					{
						MessageBox.Show(Properties.Resources.STR_NOT_LOGGEDIN, "Houston, we have a problem...", MessageBoxButton.OK, MessageBoxImage.Warning);
						// Hiding raises this handler again with IsVisible false, so the login
						// check does not repeat.
						Hide();
					}
			}
			
		}

		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
				Hide();
		}
	}
}
