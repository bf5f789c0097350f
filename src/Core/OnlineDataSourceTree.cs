using System;
using System.Collections.Generic;
using System.Linq;

namespace WelvaZo.Core
{
	/// <summary>
	/// Online Data Source Tree Class - represents a tree of groups and data sources, for easy navigation
	/// </summary>
	public class OnlineDataSourceTree
	{
		/// <summary>
		/// Without a valid license every source is filed under this one group.
		/// </summary>
		private const string GroupNameFreeBuiltIn = "FREE SOURCES";

		// utility nested class to hold a node in the tree
		public class Node
		{
			public Node()
			{
				mGroupName = "";
				mDataSources = new OnlineDataSourceList();
				mSubGroups = new NodeList();
				mParent = null;
			}

			public Node(string aGroupName, Node aParent)
			{
				// Group names are stored upper-cased. The lookups in GetNode and the sort in
				// AddNode ignore case anyway.
				mGroupName = aGroupName.ToUpper();
				mDataSources = new OnlineDataSourceList();
				mSubGroups = new NodeList();
				mParent = aParent;
			}

			public void Import(OnlineDataSourceList aSources)
			{
				// sources without subtype set, are free built in sources, so make sure to head to superceding
				// groups if non-pro license
				bool load_super_groups = !ProModule.IsLicenseValid();

				// root 
				mGroupName = "SOURCES";

				foreach (OnlineDataSource src_info in aSources)
				{
					foreach (string src_grp_name in src_info.mGroupList)
					{
						string grp_name_to_use = src_grp_name;
						if (load_super_groups)
							grp_name_to_use = GroupNameFreeBuiltIn; // make everything be under free sources group, ignoring all sub groups to reduce clutter

						// "<sub>" splits a group path into nested levels, for example "A<sub>B"
						// gives node A with child B. Empty pieces are dropped, so a group string
						// made only of separators files the source straight at the root.
						string[] sub_groups = grp_name_to_use.Split(new string[] { "<sub>" }, StringSplitOptions.RemoveEmptyEntries);

						Node cur_parent = this;

						foreach (string sub_group in sub_groups)
						{
							cur_parent = GetNode(sub_group, cur_parent);
						}

						// add source to last group
						AddSource(cur_parent.mDataSources, src_info);

						// break out of group list loop now since we're going to just do superseding free group if we aren't pro anyway
						if (load_super_groups)
							break;
					}
				}
			}

			// if existing node doesn't exist, it will be created
			private Node GetNode(string aNodeName, Node aParentNode)
			{
				// look for matching name in sub-groups

				foreach (Node cur_node in aParentNode.mSubGroups)
				{
					// The first sub-group whose name matches, ignoring case, is reused, so "Roads"
					// and "ROADS" share one node.
					if (String.Compare(aNodeName, cur_node.mGroupName, true) == 0)
						return cur_node;
				}

				// no match so create one
				Node to_return = new Node(aNodeName, aParentNode);
				AddNode(aParentNode.mSubGroups, to_return);

				return to_return;
			}

			private void AddSource(OnlineDataSourceList aList, OnlineDataSource aSource)
			{
				for (int src_idx = 0; src_idx < aList.Count; src_idx++)
				{
					// make sure alphabetically ordered
					if (String.Compare(aSource.mName, aList[src_idx].mName, true) <= 0)
					{
						aList.Insert(src_idx, aSource);
						return;
					}
				}

				// didn't find anything bigger than us, so add to the end
				aList.Add(aSource);
			}

			private void AddNode(NodeList aList, Node aNode)
			{
				for (int node_idx = 0; node_idx < aList.Count; node_idx++)
				{
					// make sure alphabetically ordered
					if (String.Compare(aNode.mGroupName, aList[node_idx].mGroupName, true) <= 0)
					{
						aList.Insert(node_idx, aNode);
						return;
					}
				}

				// didn't find anything bigger than us so add to end
				aList.Add(aNode);
			}

			// data members
			public string mGroupName;
			public OnlineDataSourceList mDataSources;
			public NodeList mSubGroups;
			public Node mParent;

		}

		// nested classes to hold list of nodes
		public class NodeList : ListEx<Node>
		{
			public NodeList()
			{ }
			public NodeList(int aCapacity)
				: base(aCapacity)
			{ }
		}

		// constructor
		public OnlineDataSourceTree()
		{
			mSourceList = new OnlineDataSourceList();
			mRoot = null;
		}

		// return false on failure
		public bool LoadFromUrl(string aUrl, OnlineDataSource.SubType aSubType)
		{
			OnlineDataSourceList new_sources = new OnlineDataSourceList();
                if (new_sources.LoadFromUrl(aUrl, aSubType))
				{
					// A successful load with no entries still returns true, and the tree is left
					// as it was, possibly with a null root.
					if (!new_sources.IsEmpty())
					{
						if (mRoot == null)
							mRoot = new Node();

						mRoot.Import(new_sources);
						// The flat list and the tree both hold the same source objects, so
						// DeleteSource can remove one object from both.
						mSourceList.AddRange(new_sources);
					}

					return true;
				}

			return false;
		}

		// return false on failure
		public bool LoadFromXmlFile(string aFilename, OnlineDataSource.SubType aSubType)
		{
				OnlineDataSourceList new_sources = new OnlineDataSourceList();
				if (new_sources.LoadFromXmlFile(aFilename, aSubType))
				{
					if (!new_sources.IsEmpty())
					{
						if (mRoot == null)
							mRoot = new Node();

						mRoot.Import(new_sources);
						mSourceList.AddRange(new_sources);
					}

					return true;
				}

			return false;
		}

        public bool SaveToXmlFile(string aFilename, bool aIncludeBuiltIn, bool aIncludeCustom, bool aIncludeSaved)
        {
            return mSourceList.SaveToXmlFile(aFilename, aIncludeBuiltIn, aIncludeCustom, aIncludeSaved);
        }

		public Node GetRoot()
		{
			return mRoot;
		}

		public void AddCustomSource(OnlineDataSource aSource)
		{
			mSourceList.AddCustomSource(aSource);

			// update group tree object
			OnlineDataSourceList new_list = new OnlineDataSourceList();
			new_list.Add(aSource);
			if (mRoot == null)
				mRoot = new Node();
			// Only the new source is imported, so existing nodes are kept. In AddSavedSource the
			// flat list drops older entries with the same name, and the tree drops them as well.
			mRoot.Import(new_list); // re-import to get tree updated
		}

		public void AddSavedSource(OnlineDataSource aSource)
		{
			List<OnlineDataSource> old_sources = mSourceList.ToList();
			mSourceList.AddSavedSource(aSource);

			// update group tree object
			OnlineDataSourceList new_list = new OnlineDataSourceList();
			new_list.Add(aSource);
			if (mRoot == null)
				mRoot = new Node();
			foreach (OnlineDataSource old_src in old_sources)
			{
				if (!mSourceList.Any(s => ReferenceEquals(s, old_src)))
					RemoveFromTree(mRoot, old_src);
			}
			mRoot.Import(new_list); // re-import to get tree updated
		}

		private void RemoveFromTree(Node aNode, OnlineDataSource aSource)
		{
			aNode.mDataSources.Remove(aSource);
			for (int sub_idx = aNode.mSubGroups.Count - 1; sub_idx >= 0; sub_idx--)
			{
				Node sub_node = aNode.mSubGroups[sub_idx];
				RemoveFromTree(sub_node, aSource);
				if (sub_node.mDataSources.IsEmpty() && sub_node.mSubGroups.IsEmpty())
					aNode.mSubGroups.RemoveAt(sub_idx);
			}
		}

		public void DeleteSource(Node aNode, int aSourceIdx)
		{
			// aSourceIdx indexes this node's own list, not the flat list.
			OnlineDataSource to_delete = aNode.mDataSources[aSourceIdx];

			// remove from main source list
			mSourceList.Remove(to_delete);

			// remove from node
			aNode.mDataSources.Remove(to_delete);

			// remove node from tree if empty now
			if (aNode.mDataSources.IsEmpty() && aNode.mSubGroups.IsEmpty() && aNode.mParent != null)
				aNode.mParent.mSubGroups.Remove(aNode); // remove if no more datasource and no more sub-nodes
		}

		public void WriteSourceTree(string aFilename)
		{
			TextFile sFile = new TextFile();
			if (sFile.OpenWrite(aFilename, false)) // don't append
			{
				// recursively write all levels
				WriteSourceTreeNode(GetRoot(), sFile);

				sFile.Close();
			}
		}

		private void WriteSourceTreeNode(Node aNode, TextFile aFile)
		{
			// first write all sources in this node
			if (aNode.mParent != null && !aNode.mDataSources.IsEmpty()) // don't print root group
			{
				aFile.WriteLine("******************************************");
				aFile.WriteLine(GetSourceTreeNodeFullGroupName(aNode));
				aFile.WriteLine("******************************************");
				aFile.WriteLine(""); // extra line
			}

			foreach (OnlineDataSource cur_src in aNode.mDataSources)
			{
				aFile.WriteLine(cur_src.mName);
				aFile.WriteLine(string.Format("   Type: {0}", cur_src.mType)); // enum is what we want anyway
				// The other types print only the name and the type.
				switch (cur_src.mType)
				{
				case OnlineDataSource.Type.TMS: // fall through
				case OnlineDataSource.Type.WMS:
					aFile.WriteLine(string.Format("   URL: {0}", cur_src.mBaseURL));
					break;

				case OnlineDataSource.Type.WCS:  // fall through
				case OnlineDataSource.Type.WFS:
					aFile.WriteLine(string.Format("   Server Caps URL: {0}", cur_src.mGetCapsURL));
					break;
				}

				aFile.WriteLine(""); // extra separator
			}

			foreach (Node cur_sub_node in aNode.mSubGroups)
			{
				WriteSourceTreeNode(cur_sub_node, aFile);
			}
		}

		private string GetSourceTreeNodeFullGroupName(Node aNode)
		{
			// recording group names on way up (node to root)
			StringList group_list = new StringList();
			for (Node cur_grp_info = aNode; cur_grp_info != null; cur_grp_info = cur_grp_info.mParent)
			{
				group_list.Add(cur_grp_info.mGroupName);
			}

			// remove root
			group_list.RemoveAt(group_list.Count - 1);

			// reverse list since was in opposite order from how they are joined
			group_list.Reverse();

			// now join them together
			string grp_name_to_return = "";
			bool is_first = true;
			foreach (string cur_str in group_list)
			{
				if (is_first)
				{
					grp_name_to_return = cur_str;
					is_first = false;
				}
				else
					grp_name_to_return += " | " + cur_str;
			}

			return grp_name_to_return;
		}
        
		// get full group name up to current level (returns a string with group names separated by |) - i.e for FILE SOURCES > SUBFOLDER > SUBSUBFOLDER it would return "SUBFOLDER | SUBSUBFOLDER"
		public static string GetCurrentGroupPath(Node aNode)
		{
			// go up all ancestors until root finding group names, skipping the root
			string group_path = aNode.mGroupName;
			for (Node cur_grp_info = aNode.mParent; cur_grp_info != null; cur_grp_info = cur_grp_info.mParent)
			{
				// A node with no parent is the root, so its name is left out of the path.
				if (cur_grp_info.mParent != null) // do not add root names, since at that level
					group_path = cur_grp_info.mGroupName + " | " + group_path; // add to front since going up tree
			}

			return group_path;
		}


		Node mRoot;

		OnlineDataSourceList mSourceList; // contains all sources currently in tree
    }

}
