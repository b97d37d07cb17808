/*
 * A list row that also carries its RsItem, so the dialog can reach the instance behind each row.
 */
using System.Windows.Forms;

namespace GarteTo.SSRSExtension.Installer
{
    /// <summary>
    /// stroes additional values for ListView component
    /// </summary>
    internal class RsLitViewItem : ListViewItem
    {
        public RsItem RsItem { get; set; }
    }
}
