/*
 * Reads an XML file with a forward-only XmlReader and turns it into StartElement and EndElement
 * callbacks for a subclass. A stack of open elements lets the subclass ask about ancestors during
 * a callback. URL and string input are first written to a temporary file, parsed through the same
 * ParseFile path, and the file is then deleted. Each Element keeps its name, the name without any
 * namespace prefix, its attributes, and the last text read while it was on top of the stack.
 */
using System;
using System.IO;
using System.Xml;

namespace WelvaZo.Core
{
	/// <summary>
	/// Base class for decoding and parsing XML files
	/// </summary>
	public abstract class XmlDecoder
	{
		#region Protected static members

		protected static string RemoveTagPrefix(string aTag)
		{
			// Keeps only the part after the last colon, so "gml:pos" becomes "pos" and "a:b:c"
			// becomes "c"; a name with no colon comes back unchanged.
			int pos = aTag.LastIndexOf(':');

			if (-1 != pos)
				return aTag.Substring(pos + 1);

			return aTag;
		}

		#endregion

		#region Protected nested types

		protected class Element
		{
			public Element(string aName)
			{
				mName = aName;
				mNameNoPrefix = RemoveTagPrefix(aName);
				mText = "";
				mAttrValList = new AttrValueList();
			}

			public string mName;
			public string mNameNoPrefix;
			public string mText;
			public AttrValueList mAttrValList;
		}

		protected class ElementList : ListEx<Element>
		{
			public ElementList() : base() { }
			public ElementList(int aCapacity) : base(aCapacity) { }
		}

		#endregion

		#region Fields
		private ElementList mElementStack;
		#endregion

		#region Public enums

		public enum ParseFromUrlResult
		{
			OK,

			FailDownloadUnauthorized,
			FailDownloadRequestTimeout,
			FailDownloadOther,

			FailParse
		};

		#endregion

		#region Public methods

		public ParseFromUrlResult ParseFromURL(string aURL, int aTimeoutMS,
											   string aUsername = "", string aPassword = "")
		{
			// Starts as FailParse, so a successful download whose file fails to parse reports
			// FailParse. Each download failure maps to its own result, and the temp file is
			// deleted in every case.
			ParseFromUrlResult ret = ParseFromUrlResult.FailParse;

			string fileName = FileSysUtils.CreateTempFile("xml");

			switch (WebUtils.DownloadFile(aURL, fileName, aTimeoutMS, aUsername, aPassword))
			{
				case WebUtils.DownloadResult.OK:
					if (ParseFromFile(fileName))
						ret = ParseFromUrlResult.OK;
					break;

				case WebUtils.DownloadResult.FailUnauthorized:
					ret = ParseFromUrlResult.FailDownloadUnauthorized;
					break;

				case WebUtils.DownloadResult.FailRequestTimeout:
					ret = ParseFromUrlResult.FailDownloadRequestTimeout;
					break;

				default:
					ret = ParseFromUrlResult.FailDownloadOther;
					break;
			}

			FileSysUtils.DeleteFile(fileName);

			return ret;
		}

		public bool ParseFromFile(string aFilename)
		{
			return ParseFile(aFilename);
		}

		public bool ParseFromString(string aXmlString)
		{
			bool bRetVal = false;

			// write string to temp file to parse
			string tempFileName = FileSysUtils.CreateTempFile("xml");

			// Any exception while writing or parsing is swallowed and reported as false, and the
			// temp file is still deleted afterwards.
			try
			{
				TextFile tempFile = new TextFile();

				if (tempFile.OpenWrite(tempFileName, false))
				{
					tempFile.WriteLine(aXmlString);
					tempFile.Close();
				}

				bRetVal = ParseFile(tempFileName);
			}
			catch
			{ }

			FileSysUtils.DeleteFile(tempFileName);

			return bRetVal;
		}

		#endregion

		#region Protected methods

		protected XmlDecoder()
		{
			mElementStack = new ElementList();
		}

		protected abstract void StartElement(Element aElement);
		protected abstract void EndElement(Element aElement);

		protected string GetParentElement(bool aNoPrefix = false)
		{
			string ret = "";

			// The stack top is the current element, so the parent sits at Count − 2. With only the
			// root open, "" is returned.
			if (mElementStack.Count > 1)
			{
				if (aNoPrefix)
					ret = mElementStack[mElementStack.Count - 2].mNameNoPrefix;
				else
					ret = mElementStack[mElementStack.Count - 2].mName;
			}

			return ret;
		}

		protected string GetGrandParentElement(bool aNoPrefix = false)
		{
			string ret = "";

			if (mElementStack.Count > 2)
			{
				if (aNoPrefix)
					ret = mElementStack[mElementStack.Count - 3].mNameNoPrefix;
				else
					ret = mElementStack[mElementStack.Count - 3].mName;
			}

			return ret;
		}


		protected int GetElementStackDepth()
		{
			return mElementStack.Count;
		}

		protected bool IsInTag(string aTagName, bool aIgnorePrefix = false)
		{
			// Searches from the innermost open element outward, case-insensitively, and includes
			// the current element itself. aIgnorePrefix strips prefixes from the stack names only,
			// not from aTagName.
			for (int i = mElementStack.Count - 1; i >= 0; --i)
			{
				if (aIgnorePrefix)
				{
					string tempTag = RemoveTagPrefix(mElementStack[i].mName);

					if (string.Compare(aTagName, tempTag, true) == 0)
						return true;
				}
				else
				{
					if (string.Compare(aTagName, mElementStack[i].mName, true) == 0)
						return true;
				}
			}

			return false;
		}

		#endregion

		#region Private methods

		private bool ParseFile(string aFilename)
		{
			// A fresh stack for each parse keeps elements left open by an earlier failed parse out
			// of this one.
			mElementStack = new ElementList();

			try
			{
				using (XmlReader reader = XmlReader.Create(aFilename))
				{
					while (reader.Read())
					{
						XmlNodeType nType = reader.NodeType;

						if (nType == XmlNodeType.Element)
							OnStartElement(reader);
						else if (nType == XmlNodeType.EndElement)
							OnEndElement(reader);
						else if (nType == XmlNodeType.Text || nType == XmlNodeType.CDATA)
							OnText(reader);
					}
				}
			}
			catch
			{
				// Any reader exception, including malformed XML, ends parsing with false;
				// callbacks already made for earlier elements are not undone.
				return false;
			}

			return true;
		}

		private void OnStartElement(XmlReader aReader)
		{
			// add new element object to stack
			Element tempElem = new Element(aReader.Name);

			// check if any attributes
			if (aReader.HasAttributes)
			{
				// Reading attributes moves the reader onto them. It must be moved back before
				// IsEmptyElement is read and before the name check in OnEndElement, since both
				// refer to the element node.
				aReader.MoveToFirstAttribute();
				
				tempElem.mAttrValList.Add(aReader.Name, aReader.Value, false);

				while (aReader.MoveToNextAttribute())
				{
					tempElem.mAttrValList.Add(aReader.Name, aReader.Value, false);
				}

				// Move the reader back to the element node.
				aReader.MoveToElement();
			}

			// Pushing before StartElement lets the subclass see this element as the stack top, and
			// its ancestors through GetParentElement, during the callback.
			mElementStack.Add(tempElem);

			// notify decoder
			StartElement(tempElem);

			// empty tag will not get end element callback, so need to take care of here
			if (aReader.IsEmptyElement)
				OnEndElement(aReader);
		}

		/// <summary>
		/// Called from the read loop for end tags, and from OnStartElement for self-closing tags,
		/// for which XmlReader gives no separate end node. EndElement sees the element while it is
		/// still on the stack; it is popped only afterwards.
		/// </summary>
		private void OnEndElement(XmlReader aReader)
		{
			exc.Assert(mElementStack.Count > 0);
			// reader at an end element, but stack still has elements
			exc.Assert(mElementStack.Last().mName == aReader.Name);
			// names do not match on start and end element, something wrong!

			EndElement(mElementStack.Last());

			// remove last element from stack
			mElementStack.RemoveAt(mElementStack.Count - 1);
		}

		/// <summary>
		/// Text overwrites mText rather than appending. Text that follows a child element lands on
		/// the parent, replacing any earlier text the parent had.
		/// </summary>
		private void OnText(XmlReader aReader)
		{
			// if top element is text tag, update it
			if (!mElementStack.IsEmpty())
				mElementStack.Last().mText = aReader.Value;
		}

		#endregion
	}
}
