using Foundation;
using System.CodeDom.Compiler;

namespace Mac_MarcEdit
{
	[Register ("frmBibFrame")]
	partial class frmBibFrame
	{
	}
}
