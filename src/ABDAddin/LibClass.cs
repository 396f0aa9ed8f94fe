/*
 * Holds one Visual C++ project's linker dependencies and the graph built from them, and writes
 * Graphviz DOT files for it. processDependencies fills name, uniq_name and dependencies.
 * attachProjects turns names that match other projects into children. buildTree, run after every
 * project is attached, drops children already reachable through a sibling to form realDepends, and
 * adds this project to each kept child's parents. The graph methods walk realDepends or parents,
 * write DOT into libgraph2.txt under the given folder, and run dot.exe to make a PNG; because they
 * share that file, they must run one after another.
 */
using System.IO;
using EnvDTE;

namespace ABDAddin
{
	/// <summary>
	/// This is the class dependency class, which contains all the name of the dependency class, and creates a
	/// tree type structure of the dependencies
	/// </summary>
	internal class LibClass
	{
		public string name;
		public string uniq_name;
		/// <summary>
		/// Library names with quotes and the last four characters removed; may contain empty
		/// strings.
		/// </summary>
		public string[] dependencies;
		/// <summary>
		/// Solution projects named in dependencies, in the order the names appear; null when there
		/// are none.
		/// </summary>
		public LibClass[] children;
		/// <summary>
		/// Projects that kept this one in their realDepends; filled by their buildTree calls.
		/// </summary>
		public LibClass[] parents;
		/// <summary>
		/// Same length and order as children, with null where that child is reachable through
		/// another child.
		/// </summary>
		public LibClass[] realDepends;
		/// <summary>
		/// Indexed like dependencies; holds the names that matched no project and is null
		/// elsewhere.
		/// </summary>
		public string[] externalDepends;

		public void attachProjects(LibClass[] libList)
		{
			int kk = 0;

			// Sized like dependencies, and kk advances for every name, matched or not, so the
			// indexes line up.
			externalDepends = new string[dependencies.Length];

			foreach (string cmp in dependencies)
			{
				bool found = false;

				// Only the first project with the name is taken, but a name listed twice adds that
				// project to children twice.
				foreach (LibClass lb in libList)
				{
					if (lb != null)
					{
						if (lb.name == cmp)
						{
							LibClass[] toList;
							int j = 0;

							//add this to the list of children
							if (children == null)
							{
								toList = new LibClass[1];
							}
							else
							{
								// Grows by copying into an array one larger, which keeps children
								// in the order of dependencies.
								toList = new LibClass[children.Length + 1];
								foreach (LibClass cld in children)
								{
									toList[j] = cld;
									++j;
								}
							}

							toList[j] = lb;
							children = toList;

							found = true;
							break;
						}
					}
				}

				if (!found)
				{
					externalDepends[kk] = cmp;
				}

				++kk;
			}
		}

		/// <summary>
		/// Uses children, not realDepends, for reachability, so the order in which projects run
		/// buildTree does not change which links are pruned.
		/// </summary>
		public void buildTree()
		{
			if (this.children == null)
			{
				return;
			}

			realDepends = new LibClass[this.children.Length];

			// We need to find if this class need the classes because they are linked
			// through other classes
			int kk = 0;

			string[] childNames = new string[this.children.Length];

			foreach (LibClass child in this.children)
			{
				realDepends[kk] = child;
				childNames[kk] = this.children[kk].name;
				++kk;
			}

			foreach (LibClass child in this.children)
			{
				// findLib returns every sibling name this child reaches. For example, if A links B
				// and C and B links C, findLib on B gives C, so A's realDepends becomes [B, null].
				string[] cl = child.findLib(childNames);

				if (cl != null)
				{
					foreach (string cmp in cl)
					{
						kk = 0;
						foreach (LibClass lb in this.children)
						{
							if (cmp == lb.name)
							{
								// Set to null instead of removed, so positions stay aligned with
								// children.
								this.realDepends[kk] = null;
							}
							++kk;
						}
					}
				}
			}

			// Set the children as parents
			foreach (LibClass child in this.realDepends)
			{
				// In the example, B gets A as a parent, while C's parents come only from B.
				if (child != null)
				{
					if (child.parents == null)
					{
						child.parents = new LibClass[1];
						child.parents[0] = this;
					}
					else
					{
						LibClass[] toList;
						int j = 0;

						//add this to the list of parents
						toList = new LibClass[child.parents.Length + 1];
						foreach (LibClass par in child.parents)
						{
							toList[j] = par;
							++j;
						}

						toList[child.parents.Length] = this;

						child.parents = toList;
					}
				}
			}

			return;
		}

		/// <summary>
		/// Returns the names in libList reached below this project. A child found in the list is
		/// reported without descending further; otherwise that child's own findLib result is
		/// appended. Returns null when nothing matches, and a name may appear more than once when
		/// it is reached along several paths.
		/// </summary>
		public string[] findLib(string[] libList)
		{
			if (this.children == null)
			{
				return null;
			}

			string[] nameList = null;

			int i = 0;
			string[] childNames = new string[this.children.Length];

			foreach (LibClass child in this.children)
			{
				childNames[i] = child.name;
				++i;
			}

			i = 0;

			foreach (string cmp0 in childNames)
			{
				bool found = false;

				foreach (string cmp1 in libList)
				{
					if (cmp1 == cmp0)
					{
						if (nameList == null)
						{
							nameList = new string[1];
							nameList[0] = cmp1;
						}
						else
						{
							string[] toList;
							int j = 0;

							toList = new string[nameList.Length + 1];
							foreach (string cmp2 in nameList)
							{
								toList[j] = cmp2;
								++j;
							}

							toList[nameList.Length] = cmp1;

							nameList = toList;
						}
						found = true;
						break;
					}
				}

				if (!found)
				{
					// i follows the position in childNames, so children[i] is the child that did
					// not match.
					string[] curName = this.children[i].findLib(libList);

					if (curName != null)
					{
						if (nameList == null)
						{
							nameList = curName;
						}
						else if (curName != null)
						{
							string[] toList;
							int j = 0;

							toList = new string[nameList.Length + curName.Length];
							foreach (string cmp2 in nameList)
							{
								toList[j] = cmp2;
								++j;
							}

							foreach (string cmp2 in curName)
							{
								toList[j] = cmp2;
								++j;
							}
							nameList = toList;
						}
					}
				}

				++i;
			}

			return nameList;
		}

		/// <summary>
		/// Does nothing for a project with no realDepends array. Returns at once when the name is
		/// already in nameList, which stops repeats and cycles; otherwise it records the name
		/// before recursing. A child is filled pink if it keeps at least one dependency and gets a
		/// blue outline otherwise.
		/// </summary>
		public void processFullGraph(StreamWriter GraphFile, ref string[] nameList)
		{
			if (this.realDepends == null)
			{
				return;
			}
			else
			{
				foreach (string cmp in nameList)
				{
					if (cmp == name)
					{
						return;
					}
				}

				string[] toList;
				int j = 0;

				//add this to the list of names
				toList = new string[nameList.Length + 1];
				foreach (string par in nameList)
				{
					toList[j] = par;
					++j;
				}

				toList[nameList.Length] = this.name;

				nameList = toList;

				foreach (LibClass child in this.realDepends)
				{
					if (child != null)
					{
						if (child.realDepends == null)
						{
							GraphFile.WriteLine("\"" + child.name + "\" [shape=box,color=SteelBlue1];");
						}
						else
						{
							bool hasDepends = false;

							foreach (LibClass lib in child.realDepends)
							{
								if (lib != null)
								{
									hasDepends = true;
									GraphFile.WriteLine("\"" + child.name + "\" [shape=box,style=filled,color=hotpink1];");
									break;
								}
							}

							if (!hasDepends)
							{
								GraphFile.WriteLine("\"" + child.name + "\" [shape=box,color=SteelBlue1];");
							}
						}

						GraphFile.WriteLine("\"" + this.name + "\" -> \"" + child.name + "\"");
						child.processFullGraph(GraphFile, ref nameList);
					}
				}
			}
		}

		/// <summary>
		/// Draws an edge from this project to every raw dependency name, filling pink those that
		/// match children, into &lt;name&gt;_BasLibGraph.png. It returns without writing anything
		/// unless a running DTE registered as VisualStudio.DTE.7.1 is found.
		/// </summary>
		public void processBasicGraph(string full_path)
		{
			try
			{
				DTE dte = (DTE)System.Runtime.InteropServices.Marshal.GetActiveObject("VisualStudio.DTE.7.1");
			}
			catch (System.Runtime.InteropServices.COMException)
			{
				return;
			}

			StreamWriter GraphFile;

			string full_filename = full_path + "libgraph2.txt";

			if ( System.IO.File.Exists( full_filename ) )
			{
				System.IO.File.Delete( full_filename );
			}

			GraphFile = System.IO.File.CreateText( full_filename );
			GraphFile.WriteLine("digraph G {");
			GraphFile.WriteLine("\"" + this.name + "\" [shape=box,style=filled,color=olivedrab1];");

			if (this.dependencies == null)
			{
				return;
			}

			foreach (string cmp in this.dependencies)
			{
				bool found = false;

				if (this.children != null)
				{
					foreach (LibClass lb in this.children)
					{
						if (lb.name == cmp)
						{
							GraphFile.WriteLine("\"" + cmp + "\" [shape=box,style=filled,color=hotpink1];");
							GraphFile.WriteLine("\"" + this.name + "\" -> \"" + cmp + "\"");
							found = true;
							break;
						}
					}
				}

				if (!found)
				{
					GraphFile.WriteLine("\"" + this.name + "\" -> \"" + cmp + "\"");
				}
			}
			GraphFile.WriteLine("}");

			GraphFile.Flush();
			GraphFile.Close();

			string cmdLine = " -Tpng \""
				+ full_filename
				+ "\" -o \"" + full_path + name + "_BasLibGraph.png\"";

			System.Diagnostics.Process proc = new System.Diagnostics.Process();
			proc.StartInfo.FileName=@"dot.exe";
			proc.StartInfo.Arguments=cmdLine;
            proc.StartInfo.WindowStyle=System.Diagnostics.ProcessWindowStyle.Hidden;

			proc.Start();
			proc.WaitForExit();
		}

		public void processExtendedGraph(string full_path)
		{
			StreamWriter GraphFile;

			// libgraph2.txt is overwritten by each graph method; the DOT file is closed before
			// dot.exe reads it.
			string full_filename = full_path + "libgraph2.txt";

			if ( System.IO.File.Exists( full_filename ) )
			{
				System.IO.File.Delete( full_filename );
			}

			GraphFile = System.IO.File.CreateText( full_filename );
			GraphFile.WriteLine("digraph G {");
			GraphFile.WriteLine("\"" + this.name + "\" [shape=box,style=filled,color=LawnGreen];");

			if (this.realDepends != null)
			{
				// Seeding the list with this project's name keeps a path that leads back to it
				// from being expanded again.
				string[] nameList = {this.name};
				string cmp = "{ rank = same;";

				foreach (LibClass child in this.realDepends)
				{
					if (child != null)
					{
						GraphFile.WriteLine("\"" + child.name + "\" [shape=box,style=filled,color=hotpink1];");
						// create is false because the direct child's node line has just been
						// written.
						child.createGraph(GraphFile, name, ref nameList, false);
						cmp = cmp + "\"" + child.name + "\";";
					}
				}
                cmp = cmp + "}";
				GraphFile.WriteLine(cmp);
			}
			GraphFile.WriteLine("}");

			GraphFile.Flush();
			GraphFile.Close();

			string cmdLine = " -Tpng \""
				+ full_filename
				+ "\" -o \"" + full_path + name + "_ExtLibGraph.png\"";

			System.Diagnostics.Process proc = new System.Diagnostics.Process();
			proc.StartInfo.FileName=@"dot.exe";
			proc.StartInfo.Arguments=cmdLine;
            proc.StartInfo.WindowStyle=System.Diagnostics.ProcessWindowStyle.Hidden;
			// A missing dot.exe makes Start throw, and the callers in ABDAddinMainClass catch and
			// report it.
			proc.Start();
			proc.WaitForExit();
		}

		/// <summary>
		/// Always writes the edge from parentName. A project with no realDepends, or one already in
		/// nameList, stops there, so each subtree is expanded once; otherwise the name is recorded,
		/// a bisque node line is written when create is true, and the method recurses into the kept
		/// dependencies, which share one rank.
		/// </summary>
		public void createGraph( StreamWriter GraphFile, string parentName, ref string[] nameList, bool create )
		{
			GraphFile.WriteLine("\"" + parentName + "\" -> \"" + name + "\"");

			if (this.realDepends == null)
			{
				return;
			}
			else
			{
				foreach (string cmp in nameList)
				{
					if (cmp == name)
					{
						return;
					}
				}

				string[] toList;
				int j = 0;

				//add this to the list of names
				toList = new string[nameList.Length + 1];
				foreach (string par in nameList)
				{
					toList[j] = par;
					++j;
				}

				toList[nameList.Length] = this.name;

				nameList = toList;

				if ( create == true )
				{
					GraphFile.WriteLine("\"" + this.name + "\" [shape=box,style=filled,color=bisque];");
				}

				if (this.realDepends != null)
				{
					string cmp = "{ rank = same;";
					foreach (LibClass child in this.realDepends)
					{
						if (child != null)
						{
							child.createGraph(GraphFile, name, ref nameList, true);
							cmp = cmp + "\"" + child.name + "\";";
						}
					}

					cmp = cmp + "}";
					GraphFile.WriteLine(cmp);
				}
			}
		}

		/// <summary>
		/// Draws this project in pink with a green node and an edge for each entry in parents, into
		/// &lt;name&gt;_RequiredBy.png. Projects that reach it only indirectly were pruned from
		/// their realDepends, so they do not appear.
		/// </summary>
		public void processParentGraph(string full_path)
		{
			StreamWriter GraphFile;

			string full_filename = full_path + "libgraph2.txt";

			if ( System.IO.File.Exists( full_filename ) )
			{
				System.IO.File.Delete( full_filename );
			}

			GraphFile = System.IO.File.CreateText( full_filename );
			GraphFile.WriteLine("digraph G {");
			GraphFile.WriteLine("\"" + this.name + "\" [shape=box,style=filled,color=hotpink1];");

			if (this.parents != null)
			{
				foreach (LibClass parent in this.parents)
				{
					if (parent != null)
					{
						GraphFile.WriteLine("\"" + parent.name + "\" [shape=box,style=filled,color=LawnGreen];");
						GraphFile.WriteLine("\"" + parent.name + "\" -> \"" + name + "\"");
					}
				}
			}
			GraphFile.WriteLine("}");

			GraphFile.Flush();
			GraphFile.Close();

			string cmdLine = " -Tpng \""
				+ full_filename
				+ "\" -o \"" + full_path + name + "_RequiredBy.png\"";

			System.Diagnostics.Process proc = new System.Diagnostics.Process();
			proc.StartInfo.FileName=@"dot.exe";
			proc.StartInfo.Arguments=cmdLine;
            proc.StartInfo.WindowStyle=System.Diagnostics.ProcessWindowStyle.Hidden;
			proc.Start();
			proc.WaitForExit();

			return;
		}
	}
}
