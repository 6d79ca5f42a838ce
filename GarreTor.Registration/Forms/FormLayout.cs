using System.ComponentModel;
using System.Windows.Forms;

namespace GarreTor.Registration.Forms
{
    /// <summary>
    /// Places the forms' controls and binds them to their view models.
    /// </summary>
    internal static class FormLayout
    {
        public static T Place<T>(Control parent, T control, int x, int y, int width, string text = null) where T : Control
        {
            control.SetBounds(x, y, width, control.Height);
            if (text != null)
            {
                control.Text = text;
            }
            parent.Controls.Add(control);
            return control;
        }

        /// <summary>
        /// Shows the view model's property on the control; a two-way binding also writes every
        /// change of the control back.
        /// </summary>
        public static void Bind(Control control, string property, object source, string member, bool twoWay = false)
        {
            var binding = control.DataBindings.Add(property, source, member, false,
                                                   twoWay ? DataSourceUpdateMode.OnPropertyChanged : DataSourceUpdateMode.Never);
            // Mono's bindings do not follow INotifyPropertyChanged, so a shown value is read again
            // when its property changes.
            if (!twoWay)
            {
                ((INotifyPropertyChanged)source).PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == member)
                    {
                        binding.ReadValue();
                    }
                };
            }
        }

        public static Button AddButton(Form form, string text, int x, int y)
        {
            return Place(form, new Button(), x, y, 90, text);
        }

        /// <summary>
        /// A link that opens its URL through the view model's LinkClicked handler.
        /// </summary>
        public static LinkLabel AddLink(Form form, string text, int x, int y, int width, string url, LinkLabelLinkClickedEventHandler clicked)
        {
            var link = Place(form, new LinkLabel(), x, y, width, text);
            link.Tag = url;
            link.LinkClicked += clicked;
            return link;
        }
    }
}
