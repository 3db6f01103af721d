using Foundation;
using System.CodeDom.Compiler;

namespace Mac_MarcEdit
{
	[Register ("frmExportSettings")]
	partial class frmExportSettings
	{
	}
}
