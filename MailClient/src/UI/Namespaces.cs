// Namespaces that files of the interface import but that hold nothing here.
namespace Microsoft.DotNetRulz.UI.Localization { }
namespace Microsoft.DotNetRulz.UI.Controls.DataGrid { }
