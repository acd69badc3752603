// Plays the host program's part: loads the wrapper by name, as the host meets it, and makes its four calls.
namespace Subassembly{
	class Host{
		static void Main(){
			System.Type type = System.Type.GetType("Subassembly.Brest_Wall, Brest_Wall", true);
			object wrapper = System.Activator.CreateInstance(type);
			foreach(string name in new[]{"GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw"})
				type.GetMethod(name).Invoke(wrapper, null);
		}
	}
}
