/*
 * Builds an in-memory tree of named tags, each with attributes and either text content or child
 * tags, and writes it as indented XML text. Children are made through addTag, which links them to
 * their parent. write recurses depth-first, writing the start tag, then the content or the
 * children, then the end tag.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Alvetro.Utils
{
	public class simpleXMLTag
	{
		string m_name;
		string content;
		Dictionary <string, string>pars = new Dictionary<string,string>();
		public List<simpleXMLTag> subTags = new List<simpleXMLTag>();
		public simpleXMLTag parent;

		protected simpleXMLTag(string name) 
		{
			m_name = name;
		}

		public string getContent()
		{
			return this.content;
		}

		public void setContent(string s)
		{
			content = s;
		}


		public void setName(string name)
		{
			m_name = name;
		}

		public string getName()
		{
			return m_name;
		}
		public simpleXMLTag setParam(string key, string value)
		{

			// Dictionary.Add throws on a duplicate key, so each attribute can be set only once.
			// Returning this allows chained calls.
			pars.Add(key, value);
			return this;
		}
		public List<string> GetParamKeys()
		{
			return this.pars.Select(x => x.Key).ToList();
		}
		public simpleXMLTag addTag(string name)
		{
			simpleXMLTag ret = new simpleXMLTag(name);
			ret.parent = this;
			subTags.Add(ret);
			return ret;
		}

		public simpleXMLTag findChild(string name)
		{
			foreach (simpleXMLTag tag in this.subTags)
			{
				if (tag.m_name == name)
				{
					return tag;
				}
			}
			return null;
		}

		public simpleXMLTag findNextChild(simpleXMLTag prev, string name)
		{
			foreach (simpleXMLTag tag in this.subTags)
			{
				if (prev != null)
				{
					if (tag == prev)
					{
						prev = null;
					}
				}
				else
				{
					if (tag.m_name == name)
					{
						return tag;
					}
				}
			}
			return null;
		}

		public string getParam(string key)
		{
			string ret = "";
			// TryGetValue sets ret to null when the key is missing, so a missing attribute yields
			// null, not "".
			this.pars.TryGetValue(key, out ret);
			return ret;
		}


		void writeStartTag(StreamWriter sw, string pre)
		{
			if (this.m_name == null)
			{
				return;
			}
			string s = "";
			foreach (KeyValuePair<string, string> pair in this.pars)
			{
				s += " " + pair.Key + "=\"" + pair.Value + "\"";
			}

			// With content, the start tag, content and end tag share one line; otherwise each
			// child goes on its own line.
			if (this.content == null)
			{
				sw.WriteLine(pre + "<" + m_name + s + ">");
			}
			else
			{
				sw.Write(pre + "<" + m_name + s + ">");
			}
		}

		void writeEndTag(StreamWriter sw, string pre)
		{
			if (this.m_name == null)
			{
				return;
			}
			if (this.content == null)
			{
				sw.Write(pre);
			}
			sw.WriteLine("</" + m_name + ">");
		}

		public void write(StreamWriter sw)
		{
			write(sw, "");
		}
		public void write(StreamWriter sw, string pre)
		{
			{
				writeStartTag(sw, pre);

				if (this.content != null)
				{
					sw.Write(this.content);
				}
				else
				{
					string newPre = pre;
					// A nameless tag adds no indentation, so its children keep its level.
					if (m_name != null) newPre = pre + " ";
					foreach (simpleXMLTag sub in subTags)
					{
						sub.write(sw, newPre);
					}
				}
				writeEndTag(sw, pre);
			}
		}
	}
}
