// Stand-in for the host program's proxy template: each call prints which proxy answered.
namespace Autodesk.SubassemblyComposer.CivilRuntime{
	public class %SubassemblyClassName_Proxy%{
		void Say(string method){
			System.Console.WriteLine(method + " %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
		}
		public void Draw(){ Say("Draw"); }
		public void GetLogicalNames(){ Say("GetLogicalNames"); }
		public void GetInputParameters(){ Say("GetInputParameters"); }
		public void GetOutputParameters(){ Say("GetOutputParameters"); }
	}
}
