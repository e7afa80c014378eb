/*
 * Fills the About dialog's two labels from the executing assembly's name and version once the
 * designer has built the controls.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace TuermanagerIII
{
	/// <summary>
	/// Info-Dialog: Programmname und Version
	/// </summary>
	public partial class AboutDlg : Form
	{
		public AboutDlg()
		{
			InitializeComponent();

			AssemblyName name = Assembly.GetExecutingAssembly().GetName();
			label_Name.Text = name.Name;
			label_Version.Text = "Version " + name.Version.ToString();
		}
	}
}
