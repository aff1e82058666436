/*
 * Lets the user type C# statements, compiles them in memory and runs them inside the live program,
 * then shows either their printed output or the compiler errors. The statements are pasted into a
 * template class whose Main is invoked by reflection. The compile references every assembly loaded
 * in the current AppDomain, so the snippet can reach the running program's types. Snippets write
 * through Print into the shared static Output buffer, which CompileAndRun clears before running
 * and reads afterwards. Further tabs with property grids can be added to inspect and edit live
 * objects.
 */
using Paratext;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace Utilities
{
    public class DebugConsole : Form
    {
        /// <summary>
        /// The base code that will be used when compiling. The tagged /* CODE */ area
        /// will be replaced with the code that is in the uiCode.Text field.
        /// </summary>
        string basecode = @"
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Text;
using Paratext;
//using System.Linq;

namespace Utilities 
{
    public class Temp 
    {
        public static StringBuilder Output = new StringBuilder();

        static public void Main() 
        {
            /* CODE */
        }

        static public void Print(params object[] p) 
        {
            Utilities.DebugConsole.Print(p);
        }
    }
}";

        /// <summary>
        /// Create a simple c# (.net 2.0) console that you can use to interact with
        /// the parent program while it is runnning.
        /// </summary>
        public DebugConsole()
        {
            InitializeComponent();
            // Seeds the editor with a one-line snippet so that Execute produces output straight
            // away.
            uiCode.Text = "Print(\"hello\");";
        }

        /// <summary>
        /// Add an additional tab with a propertyGrid that displays the passed object.
        /// For example to add a tab that lets you view and modify the current scripture
        /// text, you could do something like this:
        /// 
        /// DebugConsole dc = new DebugConsole();
        /// dc.AddPropertyGrid("bookset", Program.BookSet);
        /// 
        /// This will not re-evaluate the object passed each time it runs so you will need to
        /// add new pages to the tabControl if you have new objects you want to inspect.
        /// </summary>
        /// <param name="name">The name that will be displayed on the tab</param>
        /// <param name="obj">The object you wish to inspect, view and modify.</param>
        public void AddPropertyGrid(string name, object obj)
        {
            PropertyGrid pg = new PropertyGrid();
            pg.Dock = DockStyle.Fill;
            TabPage tp = new TabPage(name);
            tp.Controls.Add(pg);
            uiTabControl.TabPages.Add(tp);
            pg.SelectedObject = obj;
        }

        /// <summary>
        /// Click event on the execute button.
        /// </summary>
        /// <param name="sender">not used.</param>
        /// <param name="e">not used.</param>
        private void uiExec_Click(object sender, EventArgs e)
        {
            try
            {
                // The snippet replaces the marker text as it stands and becomes the body of the
                // static Temp.Main, so it must be valid method-body code and can only use the
                // namespaces the template already imports.
                uiResults.Text = CompileAndRun(basecode.Replace("/* CODE */", uiCode.Text));
            }
            catch (TargetInvocationException ex)
            {
                // Reflection wraps any exception thrown inside the snippet's Main in a
                // TargetInvocationException, so the inner exception is the snippet's own. Only
                // this type is caught here; any other exception leaves the handler.
                uiResults.Text = ex.InnerException.ToString()
                    + ex.InnerException.StackTrace;
            }
        }


        /// <summary>
        /// Mimics the behavior of C#'s Console.WriteLine(...) function. The
        /// output will be added to the results field of the debug console.
        /// </summary>
        /// <param name="p">A list of objects to write out.</param>
        public static void Print(params object[] p)
        {
            // At least one argument is required. A single argument is written as a whole line.
            // With more, the first is a format string and the rest are its arguments:
            // Print("{0}+{1}", 2, 3) appends "2+3" with no line break.
            if (p.Length == 1)
            {
                Output.AppendLine(Convert.ToString(p[0]));
            }
            else
            {
                Output.AppendFormat(p[0].ToString(), p.Skip(1).ToArray());
            }
        }

        /// <summary>
        /// Compile and execute the passed array of strings which should contain the
        /// entire c# (.net 2.0) code.
        /// </summary>
        /// <param name="code">An array of strings containing the escaped c# code to execute.</param>
        /// <returns>The results of executing the code.</returns>
        private String CompileAndRun(params string[] code)
        {
            // Each element of code is compiled as a separate source text. uiExec_Click passes
            // exactly one element, the filled-in template.
            CompilerParameters param = new System.CodeDom.Compiler.CompilerParameters();
            System.IO.Directory.GetCurrentDirectory();
            // The assembly is built as an in-memory library rather than an executable, so Main is
            // never an entry point and is called by reflection further down.
            param.GenerateInMemory = true;
            param.TreatWarningsAsErrors = false;
            param.GenerateExecutable = false;

            // add all of the files loaded in the current AppDomain so you have access
            // to everything! Some can't be used "as is" so were wrapped in try/catches.
            AppDomain currentDomain = AppDomain.CurrentDomain;
            Assembly[] assemblies = currentDomain.GetAssemblies();
            foreach (Assembly assembly in assemblies)
            {
                try
                {
                    // The empty catch skips any assembly whose Location can't be read, so one such
                    // assembly doesn't stop the rest from being referenced. An assembly loaded from
                    // memory, such as an earlier snippet, has an empty Location and is skipped too.
                    if (assembly.Location != "")
                        param.ReferencedAssemblies.Add(assembly.Location);
                }
                catch
                {
                }
            }

            // compile the passed code and evaluate it.
            using (Microsoft.CSharp.CSharpCodeProvider codeProvider = new Microsoft.CSharp.CSharpCodeProvider())
            {
                CompilerResults results = codeProvider.CompileAssemblyFromSource(param, code);

                // Compile errors are returned as the result text, one per line after the prefix,
                // rather than thrown, so they show up in the results box.
                if (results.Errors.HasErrors)
                {
                    string msg = "Compile error: ";
                    foreach (CompilerError err in results.Errors)
                    {
                        msg += "\r\n" + err.ToString();
                    }
                    return msg;
                }

                // The lookup of Utilities.Temp and Main relies on the names in basecode. If the
                // template's names change, the lookups return null, nothing runs and the result is
                // empty.
                Module module = results.CompiledAssembly.GetModules()[0];
                Type type = null;
                MethodInfo methInfo = null;
                // Output is cleared just before Main runs, so the returned text holds only this
                // run's Print calls. Because Output is static, every console instance shares it.
                Output.Length = 0;
                if (module != null)
                {
                    type = module.GetType("Utilities.Temp");
                    if (type != null)
                    {
                        methInfo = type.GetMethod("Main");
                        if (methInfo != null)
                        {
                            // Main is static and takes no parameters, so both the target and the
                            // argument list are null.
                            methInfo.Invoke(null, null);
                        }
                    }
                }
                return Output.ToString();
            }
        }

        /// <summary>
        /// default form;
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.uiCode = new System.Windows.Forms.TextBox();
            this.uiResults = new System.Windows.Forms.TextBox();
            this.uiExec = new System.Windows.Forms.Button();
            this.uiTabControl = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.uiTabControl.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.splitContainer1.Location = new System.Drawing.Point(6, 35);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.uiCode);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.uiResults);
            this.splitContainer1.Size = new System.Drawing.Size(477, 434);
            this.splitContainer1.SplitterDistance = 228;
            this.splitContainer1.TabIndex = 0;
            // 
            // uiCode
            // 
            this.uiCode.AcceptsReturn = true;
            this.uiCode.AcceptsTab = true;
            this.uiCode.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uiCode.Location = new System.Drawing.Point(0, 0);
            this.uiCode.Multiline = true;
            this.uiCode.Name = "uiCode";
            this.uiCode.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.uiCode.Size = new System.Drawing.Size(473, 224);
            this.uiCode.TabIndex = 0;
            // 
            // uiResults
            // 
            this.uiResults.AcceptsReturn = true;
            this.uiResults.AcceptsTab = true;
            this.uiResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uiResults.Location = new System.Drawing.Point(0, 0);
            this.uiResults.Multiline = true;
            this.uiResults.Name = "uiResults";
            this.uiResults.ReadOnly = true;
            this.uiResults.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.uiResults.Size = new System.Drawing.Size(473, 198);
            this.uiResults.TabIndex = 0;
            // 
            // uiExec
            // 
            this.uiExec.AutoSize = true;
            this.uiExec.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.uiExec.Location = new System.Drawing.Point(6, 6);
            this.uiExec.Name = "uiExec";
            this.uiExec.Size = new System.Drawing.Size(56, 23);
            this.uiExec.TabIndex = 1;
            this.uiExec.Text = "Execute";
            this.uiExec.UseVisualStyleBackColor = true;
            this.uiExec.Click += new System.EventHandler(this.uiExec_Click);
            // 
            // uiTabControl
            // 
            this.uiTabControl.Controls.Add(this.tabPage1);
            this.uiTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uiTabControl.Location = new System.Drawing.Point(0, 0);
            this.uiTabControl.Name = "uiTabControl";
            this.uiTabControl.SelectedIndex = 0;
            this.uiTabControl.Size = new System.Drawing.Size(497, 501);
            this.uiTabControl.TabIndex = 2;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.uiExec);
            this.tabPage1.Controls.Add(this.splitContainer1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(489, 475);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "C# Console";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // DebugConsole
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(497, 501);
            this.Controls.Add(this.uiTabControl);
            this.Name = "DebugConsole";
            this.Text = "Debug Console";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            this.splitContainer1.ResumeLayout(false);
            this.uiTabControl.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private IContainer components;
        private SplitContainer splitContainer1;
        private TextBox uiResults;
        private TextBox uiCode;
        private Button uiExec;
        private TabControl uiTabControl;
        private TabPage tabPage1;
        /// <summary>
        /// This static buffer is the channel between compiled snippets and the window:
        /// DebugConsole.Print appends to it, and CompileAndRun resets and reads it.
        /// </summary>
        public static StringBuilder Output = new StringBuilder();
    }


}
