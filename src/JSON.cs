/*
 * Turns JSON-like text into nested Hashtables and ArrayLists in a single character scan, and reads
 * such trees back through ">"-separated paths. ParseJSON keeps the current object in node and the
 * current array in lists. It pushes the enclosing container onto nodestack at each opening bracket
 * and pops it at each closing one. Every scalar value ends up as a string, and quoted characters
 * are copied without unescaping. GetObject casts to XMLNode and XMLNodeList, so it needs a tree
 * built from those subclasses.
 */
using UnityEngine;
using System.Collections;

// only use if you need it :)
public class JSON : MonoBehaviour {
	public static Hashtable ParseJSON( string json ){
	  Hashtable node = new Hashtable();

	  ArrayList nodestack = new ArrayList();
	  ArrayList lists = new ArrayList();

	  char QUOTE = "\""[0];

	  bool quote = false;
	  bool quoted = false;
	  string tokenbuilder = string.Empty;
	  string name = string.Empty;

	  bool withinarray = false;

	  // Index 0 and the last character are skipped, so the outer braces are never scanned and
	  // top-level members go straight into the initial node, which is what gets returned.
	  for (int i = 1; i < json.Length - 1; ++i) {
		char ch = json[i];
		// An opening quote clears tokenbuilder, which drops any unquoted characters gathered
		// before it.
		if ( ch == QUOTE ) {
		  if (quote) {
			quote = false;
			quoted = true;
		  }
		  else {
			quote = true;
			tokenbuilder = string.Empty;
		  }
		  continue;
		}
		else if (quote) {
		  tokenbuilder += ch;
		  continue;
		}
		else if( ch == "{"[0] ){
		  // An object inside an array is appended to the current list, and the list is pushed so
		  // that the matching close returns to it.
		  if (withinarray) {
			node = new Hashtable();
			lists.Add(node);
			nodestack.Add(lists);
			withinarray = false;
		  }
		  else {
			node[name] = new Hashtable();

			nodestack.Add(node);
			node = (Hashtable)node[name];
			name = string.Empty;
		  }
		  continue;
		}
		else if (ch == "["[0]) {
		  // For a nested array, the outer list is pushed and scanning descends into the newly
		  // added last element.
		  if (withinarray) {
			lists.Add(new ArrayList());
			nodestack.Add(lists);
			lists = (ArrayList)lists[lists.Count -1];
		  }
		  else {
			lists = new ArrayList();
			nodestack.Add(node);
			node[name] = lists;
			name = string.Empty;
		  }

		  // withinarray makes the value flushes append to lists instead of assigning node[name].
		  withinarray = true;
		  continue;
		}
		else if (ch == "]"[0] || ch == "}"[0]) {
		  // The quoted flag lets an empty string "" be stored even though tokenbuilder is empty.
		  if (quoted || (tokenbuilder.Length > 0)){
			if (withinarray) {
			  lists.Add(tokenbuilder);
			}
			else {
			  node[name] = tokenbuilder;
			  name = string.Empty;
			}
			quoted = false;
			tokenbuilder = string.Empty;
		  }
		  // The type of the popped container decides whether the following values go to an object
		  // or to an array.
		  object o = nodestack[nodestack.Count - 1];
		  nodestack.RemoveAt(nodestack.Count - 1);
		  if (o is Hashtable) {
			node = (Hashtable)o;
			withinarray = false;
		  } else {
			lists = (ArrayList)o;
			withinarray = true;
		  }
		  continue;
		}
		else if (ch == ":"[0]) {
		  name = tokenbuilder;
		  quoted = false;
		  tokenbuilder = string.Empty;
		  continue;
		}
		else if (ch == ","[0]) {
		  if (quoted || (tokenbuilder.Length > 0)) {
			if (withinarray) {
			  lists.Add(tokenbuilder);
			}
			else {
			  node[name] = tokenbuilder;
			  name = string.Empty;
			}
			quoted = false;
			tokenbuilder = string.Empty;
		  }
		}
		else {
		  // Spaces and newlines outside quotes are appended too, so an unquoted value such as 1 in
		  // ": 1" is stored as " 1".
		  tokenbuilder += ch;
		}
	  } 
	  // Flushes the value left pending when the loop stops before the final brace. For example,
	  // {"a":"1"} reaches here with name "a" and token "1", giving node["a"] = "1".
	  if (quoted || (tokenbuilder.Length > 0) ) {
		if (withinarray) {
		  lists.Add(tokenbuilder);
		}
		else {
		  node[name] = tokenbuilder;
		  name = string.Empty;
		}
		quoted = false;
	  }
	  return node;
	}
}

public class XMLNode : Hashtable {
	public XMLNodeList GetNodeList(string path) {
		return (XMLNodeList)GetObject( path );
	}
	
	public XMLNode GetNode(string path) {
		return (XMLNode)GetObject( path );
	}
	
	public string GetValue(string path) {
		// The as-cast yields null, rather than throwing, when the path ends on a node or a list.
		return GetObject(path) as string;
	}

	/// <summary>
	/// Splits the path on '&gt;' and looks each element up as a key. When a lookup yields an
	/// ArrayList, the next element is parsed as an integer index into it. For example,
	/// "items&gt;2&gt;title" takes list items, then element 2, then key title. A value that is
	/// neither a list nor a node reached mid-path ends the walk early, and the debug message shows
	/// the part actually followed.
	/// </summary>
	private object GetObject(string path){
		string[] pathElements = path.Split(">"[0]);
		XMLNode currentNode = this;
		XMLNodeList currentNodeList = null;
		bool isNodeListFlag = false;

		for(int i = 0; i < pathElements.Length; ++i) {
			if(isNodeListFlag) {
				currentNode = (XMLNode)currentNodeList[int.Parse(pathElements[i])];
				isNodeListFlag = false;
			} else {
				object pathElementObject = currentNode[pathElements[i]];
				if(pathElementObject is ArrayList) {
					currentNodeList = (XMLNodeList)pathElementObject;
					isNodeListFlag = true;
				} else {
					if(i != pathElements.Length - 1) {
						string pathTruncated = string.Empty;
						for(int j = 0; j <= i; ++j) {
							pathTruncated += ">" + pathElements[j];
						}
						Debug.Log ("xml path search truncated. Wanted: " + path + " got: " + pathTruncated);
					}
					return pathElementObject;
				}
			}
		}
		
		// A path that ends right after a list key returns the list itself.
		if(isNodeListFlag) {
			return currentNodeList;
		} else {
			return currentNode;
		}
	}
}

public class XMLNodeList : ArrayList {
}
