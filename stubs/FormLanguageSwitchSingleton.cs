// Stand-in for the form language switcher library that the 003 and 005 main forms call; the
// library itself can't be had. It re-applies a form's own resources for the current UI culture.
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace System.Globalization
{
    public class FormLanguageSwitchSingleton
    {
        private static readonly FormLanguageSwitchSingleton m_instance = new FormLanguageSwitchSingleton();

        public static FormLanguageSwitchSingleton Instance
        {
            get { return m_instance; }
        }

        public void ChangeCurrentThreadUICulture(CultureInfo culture)
        {
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        /// <summary>
        /// Applies the form's resources for the current UI culture to the form and its controls.
        /// </summary>
        public void ChangeLanguage(Form form)
        {
            ComponentResourceManager resources = new ComponentResourceManager(form.GetType());
            form.SuspendLayout();
            resources.ApplyResources(form, "$this", CultureInfo.CurrentUICulture);
            ApplyToChildren(resources, form);
            form.ResumeLayout(true);
        }

        private static void ApplyToChildren(ComponentResourceManager resources, Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                resources.ApplyResources(control, control.Name, CultureInfo.CurrentUICulture);
                ApplyToChildren(resources, control);
            }
        }
    }
}
