using PRIRONOR.StoredData;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;

namespace PRIRONOR
{
    internal class RuntimeScript
    {
        private bool _includeDebugging = true;
        private bool _optimize = false;
        private bool _keepTheFiles = false;

        #region Constructor and Members
        public System.Collections.Generic.List<string> References = new System.Collections.Generic.List<string>();
        public System.CodeDom.Compiler.CompilerErrorCollection CompileErrors = null;

        private System.Reflection.Assembly _compiledAssembly = null;
        private string _tempFilePath = null;

        public bool IsCompiled
        {
            get
            {
                return this._compiledAssembly != null;
            }
        }

        public string TempFilePath
        {
            get { return _tempFilePath; }
            set
            {
                try
                {
                    // Creates the folder on assignment. If that fails, the error is logged and the
                    // old path is kept, so TempFilePath may not equal what was assigned.
                    if (System.IO.Directory.Exists(value) == false)
                    {
                        System.IO.Directory.CreateDirectory(value);
                    }
                    _tempFilePath = value;
                }
                catch (Exception ex)
                {
                    Util.MTErrorObj err = new Util.MTErrorObj(Util.MTErrorObj.ErrorTypes.Error, Util.MTErrorObj.Severities.Critical, Util.MTErrorObj.Actions.Shutdown, null, null, ex);
                    Util.MTError.AddError(err);
                }
            }
        }

        public bool IncludeDebugging
        {
            get
            {
                return _includeDebugging;
            }
            set
            {
                _includeDebugging = value;
            }
        }
        public bool Optimize
        {
            get
            {
                return _optimize;
            }
            set
            {
                _optimize = value;
            }
        }

        public bool KeepFiles
        {
            get
            {
                return _keepTheFiles;
            }
            set
            {
                _keepTheFiles = value;
            }
        }

        public string RunModule { get; set; }
        public string RunClass { get; set; }

        #endregion

        #region Compile and Run
        /// <summary>
        /// Compiles the requested code and assigns it to the container's CompiledAssembly property
        /// </summary>
        /// <param name="SourceCode">The source code to parse</param>
        /// <param name="AssemblyName">The name for the runtime-compiled assembly. Allows an asterisk to designate where to substitute the temp file</param>
        /// <param name="allowInMemory">Sets whether the assembly will be stored in memory</param>
        /// <remarks>https://social.msdn.microsoft.com/Forums/en-US/7a155a50-222c-458e-8da1-019cb3cc924a/c-compile-runtime-unable-to-include-debug-symbols?forum=csharplanguage</remarks>
        public void Compile(ref string SourceCode, string AssemblyName = null, bool allowInMemory = true)
        {
            if (SourceCode is null) throw new ArgumentNullException("SourceCode") { Source = "RuntimeScript.Compile" };
            string[] myList = new string[] { SourceCode };
            Compile(ref myList, AssemblyName, allowInMemory);
            // Copies the namespace-corrected text back to the caller through the ref parameter.
            SourceCode = myList[0];
        }

        /// <summary>
        /// Compiles the requested code and assigns it to the container's CompiledAssembly property
        /// </summary>
        /// <param name="SourceCode">The source code to parse</param>
        /// <param name="AssemblyName">The name for the runtime-compiled assembly. Allows an asterisk to designate where to substitute the temp file</param>
        /// <param name="allowInMemory">Sets whether the assembly will be stored in memory</param>
        /// <remarks>https://social.msdn.microsoft.com/Forums/en-US/7a155a50-222c-458e-8da1-019cb3cc924a/c-compile-runtime-unable-to-include-debug-symbols?forum=csharplanguage</remarks>
        public void Compile(System.Collections.Generic.List<string> SourceCode, string AssemblyName = null, bool allowInMemory = true)
        {
            if (SourceCode is null) throw new ArgumentNullException("SourceCode") { Source = "RuntimeScript.Compile" };
            string[] myList = SourceCode.ToArray();
            // The list overload works on a copy, so the caller's list does not see the namespace
            // correction.
            Compile(ref myList, AssemblyName, allowInMemory);
        }

        /// <summary>
        /// Compiles the requested code and assigns it to the container's CompiledAssembly property
        /// </summary>
        /// <param name="SourceCode">The source code to parse</param>
        /// <param name="AssemblyName">The name for the runtime-compiled assembly. Allows an asterisk to designate where to substitute the temp file</param>
        /// <param name="allowInMemory">Sets whether the assembly will be stored in memory</param>
        /// <remarks>https://social.msdn.microsoft.com/Forums/en-US/7a155a50-222c-458e-8da1-019cb3cc924a/c-compile-runtime-unable-to-include-debug-symbols?forum=csharplanguage</remarks>
        public void Compile(ref string[] SourceCode, string AssemblyName = null, bool allowInMemory = true)
        {
            if (SourceCode is null) throw new ArgumentNullException("SourceCode") { Source = "RuntimeScript.Compile" };

            // Clears the results of any earlier compile first, so a failed compile never leaves a
            // previous assembly usable.
            CompileErrors = null;
            _compiledAssembly = null;

            // Set up parameters
            System.CodeDom.Compiler.CompilerParameters compilerParams = new System.CodeDom.Compiler.CompilerParameters();
            //dynamic script library (DLL)
            compilerParams.GenerateExecutable = false;
            compilerParams.TreatWarningsAsErrors = false;
            //by default, compile in memory

            compilerParams.GenerateInMemory = true;
            compilerParams.IncludeDebugInformation = IncludeDebugging;

            //if a temp path is specified, trigger changes to where the file is created and stored
            if (string.IsNullOrWhiteSpace(TempFilePath) == false)
            {
                // With a temp path set, intermediate files go there and KeepFiles decides whether
                // they survive TempFiles.Delete.
                compilerParams.TempFiles = new System.CodeDom.Compiler.TempFileCollection(_tempFilePath, KeepFiles);

                if (string.IsNullOrWhiteSpace(AssemblyName) == false)
                {
                    if (AssemblyName.Contains("*"))
                    {
                        // The asterisk form uses only the text before "*" plus the temp
                        // collection's base file name. For example, "Algo*" with base "abc123"
                        // gives "Algo_abc123.dll" in the temp folder.
                        string MyTempFile = System.IO.Path.GetFileName(compilerParams.TempFiles.BasePath);
                        compilerParams.OutputAssembly = System.IO.Path.Combine(_tempFilePath, AssemblyName.SubstringBefore("*") + "_" + MyTempFile + ".dll");
                    }
                    else
                    {
                        string fileName = AssemblyName;
                        // Appends ".dll" only when the name lacks it in any letter case, so
                        // "Algo.DLL" is not doubled.
                        if (!fileName.EndsWith(".dll", StringComparison.InvariantCultureIgnoreCase)) fileName += ".dll";
                        compilerParams.OutputAssembly = System.IO.Path.Combine(_tempFilePath, fileName);
                    }
                }
            }

            //Set options so we can debug
            if (IncludeDebugging)
            {
                // Debug symbols need an assembly written to disk, so the in-memory setting and
                // allowInMemory are overridden whenever debugging is on.
                compilerParams.GenerateInMemory = false;
            }
            else
            {
                compilerParams.IncludeDebugInformation = IncludeDebugging;
                // allowInMemory only takes effect when debugging is off.
                compilerParams.GenerateInMemory = allowInMemory;
            }

            if (Optimize) compilerParams.CompilerOptions = string.Format("/optimize", Array.Empty<object>());

            // References are added only by path or name as given. Scripts that use framework types
            // beyond the compiler defaults need entries here before compiling.
            if (References.Count > 0)
            {
                string[] thisReference = References.ToArray();
                compilerParams.ReferencedAssemblies.AddRange(thisReference);
            }

            Microsoft.CSharp.CSharpCodeProvider csProvider = new Microsoft.CSharp.CSharpCodeProvider();
            // Compile the assembly.  
            System.CodeDom.Compiler.CompilerResults results = null;

            //Any code compiled at runtime goes into a .RUNTIME namespace so the real classes are not put at risk.
            //This corrects the namespaces so they end with RUNTIME, which simplifies all source scripts
            CorrectNamespace(ref SourceCode);

            results = csProvider.CompileAssemblyFromSource(compilerParams, SourceCode);

            if (!results.Errors.HasErrors)
            {
                try
                {
                    // Reading CompiledAssembly loads the output file. A missing file raises
                    // FileNotFoundException, which is logged and rethrown with its original stack.
                    _compiledAssembly = results.CompiledAssembly;
                    MTSettings.CompileErrorsLastRun = false;
                }
                catch (System.IO.FileNotFoundException ex)
                {
                    MTSettings.CompileErrorsLastRun = true;
                    System.Diagnostics.Debug.WriteLine(string.Format("RuntimeScript.Compile ERROR- Compiled file not found: Stack {0}", Util.MiscUtil.StackTrace));
                    MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
                    MTError.AddError(err);
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex).Throw();
                }
            } else
            {
                CompileErrors = results.Errors;
                // Temp files are deleted before throwing so a failed compile does not leave them
                // behind. The errors stay available in CompileErrors.
                results.TempFiles.Delete();
                throw new RuntimeCompileException(results.Errors);
            }
            results.TempFiles.Delete();
        }

        /// <summary>
        /// Break up the namespace from its current state to add a ".RUNTIME" namespace and include our primary namespace
        /// </summary>
        /// <param name="sourceCode"></param>
        private void CorrectNamespace(ref string[] sourceCode)
        {
            // A file with no "namespace " keyword ends the reader with EndOfStreamException and is
            // left unchanged.
            for (int i = 0; i < sourceCode.Length; i++)
            {
                PRIRONOR.Shared.MTPageReader reader = new PRIRONOR.Shared.MTPageReader(sourceCode[i]);
                try
                {
                    reader.SkipToS("namespace ", true);
                    string nameSpacePath = reader.ReadToEOL();
                    string nameSpacepathRuntime = nameSpacePath + ".RUNTIME";
                    // Replace changes every occurrence of the namespace text in the file, not only
                    // the declaration. For example, "X.Y" becomes "X.Y.RUNTIME" wherever it
                    // appears.
                    sourceCode[i] = sourceCode[i].Replace(nameSpacePath, nameSpacepathRuntime);
                    reader.SetSource(sourceCode[i]);
                    var newFile = new System.Text.StringBuilder();
                    newFile.AppendLine(reader.ReadToS("namespace "));
                    // Adds a using for the original namespace just before the declaration, so
                    // scripts can still reach the real classes by their short names.
                    newFile.AppendLine(string.Format("using {0};", nameSpacePath));
                    newFile.Append("namespace ");
                    newFile.AppendLine(reader.ReadToEOF());
                    sourceCode[i] = newFile.ToString();
                }
                catch (System.IO.EndOfStreamException) { }
            }
        }

        /// <summary>
        /// Gets the first available class, or the named class if supplied. Useful when you want to test a pre-compiled assembly
        /// </summary>
        /// <param name="RequestedClass">The name of the class we're looking for in the module</param>
        /// <param name="RequiredInterface">A required interface to be present</param>
        /// <returns>Type: The class we're searching for</returns>
        public Type GetClass(string RequestedClass, Type RequiredInterface)
        {
            List<Type> intList = new List<Type> { RequiredInterface };
            return GetClass(RequestedClass, intList);
        }

        /// <summary>
        /// Gets the first available class, or the named class if supplied. Useful when you want to test a pre-compiled assembly
        /// </summary>
        /// <param name="RequestedClass">The name of the class we're looking for in the module</param>
        /// <param name="RequiredInterfaces">A list of required interfaces</param>
        /// <returns>Type: The class we're searching for</returns>
        public Type GetClass(string RequestedClass, System.Collections.Generic.List<Type> RequiredInterfaces = null)
        {
            if (!(IsCompiled))
            {
                throw new ApplicationException("Must compile the module before accessing Classes or Methods") { Source = "RuntimeScript.GetClass" };
            } else {
                System.Reflection.Module thisModule = null;
                Type requestedClass = null;

                //have to load current module
                if (string.IsNullOrWhiteSpace(RunModule)) {
                    // With no RunModule set, only the first module is searched.
                    thisModule = _compiledAssembly.GetModules()[0];
                } else {
                    thisModule = _compiledAssembly.GetModule(RunModule);
                }

                if (thisModule is null) 
                {
                    throw new ArgumentException("Unable to run. No module was found matching the required criteria", "RunModule") { Source = "RuntimeScript.GetClass" };
                }
                
                //if no custom class was provided, find the first class that implements the interface
                if (string.IsNullOrWhiteSpace(RequestedClass))
                {
                    // Without a class name, the first type in module order that passes the
                    // interface check is used. With no interfaces required, that is simply the
                    // first type.
                    System.Type[] typelist = thisModule.GetTypes();
                    foreach (Type item in typelist)
                    {
                        // is this type a class + follows the Required interface?
                        if (HasInterfaces(item, RequiredInterfaces))
                        {
                            requestedClass = item;
                            break;
                        }
                    }
                } else
                {
                    // A named lookup needs the full type name, including the added .RUNTIME
                    // namespace.
                    requestedClass = thisModule.GetType(RequestedClass);
                }

                if (requestedClass is null)
                {
                    throw new ArgumentException("Unable to run. No class/type was found matching the required criteria", "RequestedClass") { Source = "RuntimeScript.GetClass" };
                }

                // Also applies to a class named explicitly, so a name alone cannot bypass the
                // interface requirement.
                if (!HasInterfaces(requestedClass, RequiredInterfaces))
                {
                    throw new ArgumentException("The requested class does not implement one or more of the required interfaces", "RequestedClass") { Source = "RuntimeScript.GetClass" };
                }

                return requestedClass;
            }
        }

        /// <summary>
        /// Gets a list of classes that start with the requested characters. Useful when you want to test a pre-compiled assembly
        /// </summary>
        /// <param name="RequestedNameStart">The start characters to search for</param>
        /// <param name="RequiredInterface">A required interface to be present</param>
        /// <returns>List(Type): The list of classes matching the condition</returns>
        public System.Collections.Generic.List<Type> GetClasses(string RequestedNameStart, Type RequiredInterface)
        {
            List<Type> intList = new List<Type> { RequiredInterface };
            return GetClasses(RequestedNameStart, intList);
        }

        /// <summary>
        /// Gets a list of classes that start with the requested characters. Useful when you want to test a pre-compiled assembly
        /// </summary>
        /// <param name="RequestedNameStart">The start characters to search for</param>
        /// <param name="RequiredInterfaces">A list of required interfaces</param>
        /// <returns>List(Type): The list of classes matching the condition</returns>
        public System.Collections.Generic.List<Type> GetClasses(string RequestedNameStart, System.Collections.Generic.List<Type> RequiredInterfaces = null)
        {
            if (!(IsCompiled)) 
            {
                throw new ApplicationException("Must compile the module before accessing Classes or Methods") { Source = "RuntimeScript.GetClass" };
            } else {
                System.Reflection.Module thisModule = null;
                System.Collections.Generic.List<Type> requestedClasses = new List<Type>();

                if (string.IsNullOrWhiteSpace(RunModule)) {
                    thisModule = _compiledAssembly.GetModules()[0];
                } else {
                    thisModule = _compiledAssembly.GetModule(RunModule);
                }

                if (thisModule is null)
                {
                    throw new ArgumentException("Unable to run. No module was found matching the required criteria", "RunModule") { Source = "RuntimeScript.GetClass" };
                }

                System.Type[] typelist = thisModule.GetTypes();
                foreach (Type item in typelist)
                {
                    // is this type a class + follows the Required interface?
                    if (HasInterfaces(item, RequiredInterfaces))
                    {
                        // have to check if a filter was applied. This will return any class that starts with the provided string
                        if (string.IsNullOrWhiteSpace(RequestedNameStart) || item.Name.StartsWith(RequestedNameStart, StringComparison.InvariantCultureIgnoreCase))
                            requestedClasses.Add(item);
                    }
                }
                return requestedClasses;
            }
        }

        private bool HasInterfaces(Type reqType, List<Type> RequiredInterfaces)
        {
            // A null or empty list counts as no requirement, so every type passes.
            if (RequiredInterfaces != null && RequiredInterfaces.Count > 0)
            {
                //first, get all the interfaces
                var interfaces = reqType.GetInterfaces();
                foreach (var myType in RequiredInterfaces)
                {
                    if (reqType.Implements(myType) == false) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gets the first available class, or the named class if supplied. Useful when you want to test a pre-compiled assembly
        /// </summary>
        /// <param name="MethodName">The name of the method to run</param>
        /// <param name="Params">(Optional) The parameters used for the method</param>
        /// <returns></returns>
        /// <remarks>Calls RunStaticMethod using PublicClass</remarks>
        public object RunStaticMethod(string MethodName, object[] Params = null)
        {
            return RunStaticMethod(this.RunClass, MethodName, Params);
        }

        /// <summary>
        /// Gets the first available class, or the named class if supplied. Useful when you want to test a pre-compiled assembly
        /// </summary>
        /// <param name="MethodClass">The class that contains the method to run</param>
        /// <param name="MethodName">The name of the method to run</param>
        /// <param name="Params">(Optional) The parameters used for the method</param>
        /// <returns>unknown. Returns the results from the method</returns>
        public object RunStaticMethod(string MethodClass, string MethodName, object[] Params = null)
        {
            object results = null;

            // Only public static methods are found, including inherited ones through
            // FlattenHierarchy. An ambiguous overloaded name makes GetMethod throw.
            var method = GetMethod(MethodClass, MethodName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy | System.Reflection.BindingFlags.Static);
            if (method == null) throw new ArgumentException("Unable to run. The specified method was not found", "Method")
            { Source = "RuntimeScript.RunStaticMethod" };

            // Static call, so the target is null. Params must match the method signature, and
            // exceptions from the script arrive wrapped by reflection.
            results = method.Invoke(null, Params);
            return results;
        }

        /// <summary>
        /// Gets the first available class, or the named class if supplied. Useful when you want to test a pre-compiled assembly
        /// </summary>
        /// <param name="MethodClass">The class that contains the method to run</param>
        /// <param name="MethodName">The name of the method to run</param>
        public System.Reflection.MethodInfo GetMethod(string MethodClass, string MethodName, System.Reflection.BindingFlags MethodFlags = System.Reflection.BindingFlags.Default)
        {
            if (string.IsNullOrWhiteSpace(MethodName)) throw new ArgumentNullException("MethodName")
            { Source = "RuntimeScript.GetMethod" };

            // A blank MethodClass falls back to the first type in the module, since no interfaces
            // are passed here.
            Type customClass = GetClass(MethodClass);
            System.Reflection.MethodInfo method = null;

            // With the default flags of BindingFlags.Default, this lookup matches nothing. Callers
            // pass explicit flags, as RunStaticMethod does.
            method = customClass.GetMethod(MethodName, MethodFlags);

            return method;
        }

        /// <summary>
        /// Gets the first available class, or the named class if supplied. Useful when you want to test a pre-compiled assembly
        /// </summary>
        /// <param name="custClass">The class you want to run. Should come from a call to GetClass</param>
        public object GetInstance(Type custClass)
        {
            // Needs a public parameterless constructor on the type.
            return Activator.CreateInstance(custClass);
        }
        #endregion

        /// <summary>
        /// Dump the assembly output to the Debug output (console)
        /// </summary>
        public void ExpoloreAssembly()
        {
            if (!IsCompiled)
            {
                return;
            }
            ExpoloreAssembly(_compiledAssembly, false);
        }
        public static void ExpoloreAssembly(System.Reflection.Assembly assembly, bool PublicOnly = false)
        {
            System.Console.WriteLine("Modules in the assembly:");
            // Writes to Console, not the Debug listener.
            foreach (var module in assembly.GetModules())
            {
                System.Console.WriteLine("Module: {0}", module);

                foreach (var type in module.GetTypes())
                {
                    if (!PublicOnly || type.IsPublic)
                    {
                        System.Console.WriteLine("\tType: {0}, Full Name: {1}", type.Name, type.FullName);

                        foreach (var method in type.GetMethods())
                        {
                            if (!PublicOnly || method.IsPublic)
                            {
                                System.Console.WriteLine("\t\tMethod: {0}", method.Name);
                            }
                        }
                    }
                }
            }
        }
    }
}
