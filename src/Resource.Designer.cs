namespace TocTime{	
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("", "16")]
	public partial class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant {
		public Resource() {
		}
	}
}
