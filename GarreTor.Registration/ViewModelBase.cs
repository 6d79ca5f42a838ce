/*
 * Base view model linking a WinForms form to close requests, shown notifications, validation and
 * property-change events. WireupFormEvents must be called first. It stores the form that
 * CenterOnForm moves and OnRequestClose closes. It also routes FormClosing through
 * Execute_RequestClose, so RequestClose subscribers see both user and programmatic closes, while a
 * shared flag stops one close from closing the form again.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace GarreTor.Registration
{
	class ViewModelBase : INotifyPropertyChanged
	{
		public event EventHandler RequestClose;
		public event EventHandler WindowShown;

		public virtual bool IsValid
		{
			get
			{
				// Valid only when IDataErrorInfo returns null for every property TypeDescriptor
				// finds; any non-null result, even an empty string, makes it invalid.
				if (this is IDataErrorInfo)
				{
					var typedThis = this as IDataErrorInfo;
					PropertyDescriptorCollection props = TypeDescriptor.GetProperties(this);

					for (int propIndex = 0; propIndex < props.Count; propIndex++)
					{
						if (typedThis[props[propIndex].Name] != null)
						{
							return false;
						}
					}
				}
				return true;
			}
		}

		protected ViewModelBase()
		{
		}

		public void Execute_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
			    var label = sender as LinkLabel;
			    if (label != null)
			    {
			        // The link target is read from the label's Tag, and any failure while starting
			        // it is ignored.
			        var url = label.Tag as string;
			        if (!string.IsNullOrEmpty(url))
			        {
			            Process.Start(url);
			        }
			    }
			}
			catch { }
		}

		public virtual void Execute_RequestClose(object sender, EventArgs e)
		{
		    var handler = RequestClose;
			if (handler != null)
			    handler(sender, e);
		}

		public void CenterOnForm(Form window)
		{
			if (window == null)
			{
				throw new ArgumentNullException("window");
			}
			if (_myForm == null)
			{
				return;
			}
		    int left;
		    int top;
		    // Example: an owner at X=100 with width 800 and this form at width 400 give left = 100
		    // + 400 - 200 = 300.
		    left = window.DesktopLocation.X + (window.DesktopBounds.Width/2) - (_myForm.DesktopBounds.Width/2);
		    top = window.DesktopLocation.Y + (window.DesktopBounds.Height/2) - (_myForm.DesktopBounds.Height/2);
			// make sure it's viewable
			if (left < SystemInformation.VirtualScreen.Left)
			{
			        left = SystemInformation.VirtualScreen.Left;
			}
			if (top < SystemInformation.VirtualScreen.Top)
			{
				top = SystemInformation.VirtualScreen.Top;
			}
		    // A manual start position makes Windows use the Location set next.
		    _myForm.StartPosition = FormStartPosition.Manual;
		    _myForm.Location = new Point(left, top);
		}

	    public void WireupFormEvents(Form form)
		{
			_myForm = form;
		    RequestClose += OnRequestClose;
		    form.FormClosing += form_FormClosing;
			form.Shown += form_Shown;
		}

		private void OnRequestClose(object sender, EventArgs e)
		{
			// Unsubscribing first means the FormClosing that Close raises re-raises RequestClose
			// without reaching here again; the flag skips Close when the close already came from
			// FormClosing.
			RequestClose -= OnRequestClose;
			if (!dontCloseFormInEvent)
			{
				dontCloseFormInEvent = true;
				if (_myForm != null) _myForm.Close();
			}
		}

		private bool dontCloseFormInEvent;

		void form_Shown(object sender, EventArgs e)
		{
		    var handler = WindowShown;
		    if (handler != null)
		        handler(sender, e);
		}

		private Form _myForm;

		void form_FormClosing(object sender, FormClosingEventArgs e)
		{
			// cancellable
			dontCloseFormInEvent = true;
			// Subscribers receive the FormClosingEventArgs as e, so they can cast it to cancel the
			// close.
			Execute_RequestClose(sender, e);
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			VerifyPropertyName(propertyName);

			var handler = PropertyChanged;
		    if (handler != null)
		        handler(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Compiled out of non-DEBUG builds, so bad names throw only while debugging.
		/// </summary>
		[Conditional("DEBUG")]
		[DebuggerStepThrough]
		private void VerifyPropertyName(string propertyName)
		{
			if (TypeDescriptor.GetProperties(this)[propertyName] == null)
			{
				var msg = "Invalid property name: " + propertyName;
				throw new Exception(msg);
			}
		}

		#endregion
	}
}
