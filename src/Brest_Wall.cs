/*
 * Loads a generated proxy assembly and forwards four parameterless calls to one shared instance of
 * a type inside it. The static constructor first decides whether the proxy dll must be rebuilt
 * from a text template, and if so fills in the template's placeholders and compiles it with
 * CodeDom. It then reflects the four methods and creates the shared instance. Every wrapper object
 * uses that same static instance and those method handles, and each public method only invokes its
 * counterpart and ignores any return value.
 */
using System;

namespace Subassembly{
	// A wrapper class for subassembly.
	// The class contain same methods as in subassembly.
	class Brest_Wall{
		private static object _subassemblyProxy;
		private static System.Reflection.MethodInfo _DrawMethod;
		private static System.Reflection.MethodInfo _GetLogicalNamesMethod;
		private static System.Reflection.MethodInfo _GetInputParametersMethod;
		private static System.Reflection.MethodInfo _GetOutputParametersMethod;
	
		static Brest_Wall(){
			_subassemblyProxy = null;
			_DrawMethod = null;
			_GetLogicalNamesMethod = null;
			_GetInputParametersMethod = null;
			_GetOutputParametersMethod = null;
			
            // The proxy dll is kept beside this assembly, but the template is looked up in the
            // host executable's folder, and the two folders can differ.
            string assemblyExecutingPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
			string proxyDllFile = System.IO.Path.Combine(assemblyExecutingPath, "b365b55da47a4069b1cfbfd9f0073ce8_Proxy.dll");
			
			string astExeLocation = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
			string templateDllFile = System.IO.Path.Combine(astExeLocation, "ProxyDllTemplate.tpl");
			
			// A rebuild happens when the dll is absent, or when the template exists and was
			// written later than the dll. If the template is absent, an existing dll is kept.
			bool needToRecompile = false;
			
			if(!System.IO.File.Exists(proxyDllFile))
				needToRecompile = true;
			else if(System.IO.File.Exists(templateDllFile)){
				DateTime proxyLastWriteTime = System.IO.File.GetLastWriteTime(proxyDllFile);
				DateTime templateLastWriteTime = System.IO.File.GetLastWriteTime(templateDllFile);
				if(proxyLastWriteTime < templateLastWriteTime)
					needToRecompile = true;
			}
			
			// Recompile the dll
			if(needToRecompile){
				string proxyCodes = System.IO.File.ReadAllText(templateDllFile);
				// Each placeholder is replaced wherever it occurs in the template text.
				proxyCodes = proxyCodes.Replace("%SubassemblyClassName_Proxy%", "Brest_Wall");
				proxyCodes = proxyCodes.Replace("%XamlFileName_Proxy%", "b365b55da47a4069b1cfbfd9f0073ce8");
				proxyCodes = proxyCodes.Replace("%Version_Proxy%", "13.3.854.0");
				
				string windowsFormsDll = "System.Windows.Forms.dll";
				string cSharpDll = "Microsoft.CSharp.dll";
				string systemDLL = "System.dll";

				string[] referencePath = new string[]{windowsFormsDll,
													cSharpDll,
													systemDLL};
				
				// The stale dll is removed before compiling, so the compiler writes a fresh file
				// at the same path.
				if(System.IO.File.Exists(proxyDllFile))
					System.IO.File.Delete(proxyDllFile);
				CompileCodes(proxyCodes, referencePath, proxyDllFile);
			}
			
			// This runs whether or not a rebuild happened, so the dll at this path must load in
			// both cases.
			InitializeMethods(proxyDllFile);
		}
		
		private static void InitializeMethods(string dllFile){
			// Any load, type lookup or construction failure is raised with the dll's path, so the
			// type fails to initialize with the original error as its cause.
			try{
				System.Reflection.Assembly dllAssembly = System.Reflection.Assembly.LoadFrom(dllFile);
				// Passing true makes a missing type throw here, rather than returning null.
				Type type = dllAssembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.Brest_Wall", true);
				
				// A method name that is not found leaves its field null.
				_DrawMethod = type.GetMethod("Draw");
				_GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");
				_GetInputParametersMethod = type.GetMethod("GetInputParameters");
				_GetOutputParametersMethod = type.GetMethod("GetOutputParameters");
				// The proxy type needs a public parameterless constructor.
				_subassemblyProxy = Activator.CreateInstance(type);
			}
			catch(Exception e){
				throw new ApplicationException("Failed to load the proxy dll " + dllFile + "!", e);
			}
		}

		private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath){
			// Passing true includes debug information, so a symbol file is written beside the dll.
			System.CodeDom.Compiler.CompilerParameters cp = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
            cp.GenerateExecutable = false;
            
            Microsoft.CSharp.CSharpCodeProvider provider = new Microsoft.CSharp.CSharpCodeProvider();

            try
            {
                System.CodeDom.Compiler.CompilerResults compileResult = provider.CompileAssemblyFromSource(cp, new[] { sourceCodes });
                // When there are errors, the message lists every entry in the collection, warnings
                // included, each on its own line.
                if (compileResult.Errors.HasErrors)
                {
                    string errors = "";
                    foreach (System.CodeDom.Compiler.CompilerError error in compileResult.Errors)
                        errors += System.Environment.NewLine + error.ToString();
                    throw new ApplicationException("Failed to compile assembly from source!" + errors);
                }
            }
            finally
            {
                if (provider != null)
                    provider.Dispose();
            }
		}
		
		/// <summary>
		/// No arguments are passed, so the proxy's method must take none. An exception thrown
		/// inside it arrives wrapped in a TargetInvocationException.
		/// </summary>
		public void Draw(){
			_DrawMethod.Invoke(_subassemblyProxy, null);
		}
		public void GetLogicalNames(){
			_GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
		}

		/// <summary>
		/// As with Draw, this forwards to the shared proxy instance created in the static
		/// constructor.
		/// </summary>
		public void GetOutputParameters(){
			_GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
		}
		public void GetInputParameters(){
			_GetInputParametersMethod.Invoke(_subassemblyProxy, null);
		}
	}
}
