/*
 * User control with a single filling panel that only stores the view hosting it, passed in through
 * SetHost.
 */
using System.Windows.Forms;
using App.Caching;

namespace Dorvetec
{
  public partial class StartPage : UserControl
  {
    private ModelEditorView host;

    public StartPage()
    {
      InitializeComponent();
    }

    internal void SetHost(ModelEditorView host)
    {
      this.host = host;
    }
  }
}
