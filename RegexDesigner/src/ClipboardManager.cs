/*
 * Moves designer elements between the tree and the system clipboard. Copying serializes each
 * selected root element to an XML string and places the whole manager object on the clipboard
 * under a private data format. Pasting reads that object back, deserializes fresh elements and
 * inserts them before the target. Test cases are only removed, never placed on the clipboard.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;
using System.Collections;

namespace RegexDesigner
{
	/// <summary>
	/// ClipboardManager の概要の説明です
	/// </summary>
	[Serializable]
	public class ClipboardManager
	{
		private static DataFormats.Format Format = DataFormats.GetFormat("Solveto.RegexDesigner");

		private string[] _elements;

		private ClipboardManager()
		{
		}

		/// <summary>
		/// Uses one shared serializer; end markers are skipped so only real content is stored, and
		/// SetDataObject publishes the result at once.
		/// </summary>
		private ClipboardManager(Element[] elements)
		{
			ArrayList items = new ArrayList();
			XmlSerializer serializer = Element.CreateSerializer(typeof(Element));
			foreach (Element ele in elements)
			{
				if (ele is EndOfChildMarkerElement)
				{
					continue;
				}
				using (StringWriter writer = new StringWriter())
				{
					ele.Serialize(serializer, writer);
					string text = writer.GetStringBuilder().ToString();
					items.Add(text);
				}
			}
			_elements = (string[])items.ToArray(typeof(string));
			SetDataObject();
		}

		/// <summary>
		/// Each call deserializes new element instances, so pasting the same clipboard twice
		/// inserts independent copies.
		/// </summary>
		private Element[] GetElements()
		{
			if (_elements == null)
			{
				return new Element[0];
			}
			int count = _elements.Length;
			Element[] ret = new Element[count];
			XmlSerializer serializer = Element.CreateSerializer(typeof(Element));
			for (int i = 0; i < count; i++)
			{
				using (StringReader reader = new StringReader(_elements[i]))
				{
					ret[i] = Element.Deserialize(serializer, reader);
				}
			}
			return ret;
		}

		/// <summary>
		/// 指定された要素、あるいはサブ要素を、クリップボードに対して操作します。
		/// </summary>
		/// <param name="elements">操作対象の要素の配列</param>
		/// <param name="fCut">クリップボードに要素が残らないように切り取る場合は true。</param>
		/// <param name="fCopy">クリップボードを経由する場合は true。</param>
		/// <returns>操作に成功したかどうか。</returns>
		public static bool CutCopy(Element[] elements, bool fCut, bool fCopy)
		{
			// MakeRootList drops nulls and any element whose ancestor appears earlier in the
			// array, so a subtree is cut or copied once.
			elements = Element.MakeRootList(elements);
			if (elements.Length == 0)
			{
				return false;
			}
			foreach (Element ele in elements)
			{
				// The document root can never be cut or copied; the operation then reports
				// failure.
				if (ele is Document)
				{
					return false;
				}
				if (ele is EndOfChildMarkerElement)
				{
					continue;
				}
				if (fCut)
				{
					ele.Remove();
				}
			}
			// Cut elements are serialized after removal; Remove only detaches an element from its
			// parent, so its children are still copied.
			if (fCopy)
			{
				new ClipboardManager(elements);
			}
			return true;
		}

		/// <summary>
		/// 指定された TestCase に対する切り取りかあるいは削除の操作を行います。
		/// </summary>
		/// <param name="tests">操作対象のテストケース。</param>
		/// <param name="fCut">クリップボードに要素を移動する場合は true、削除する場合は false。</param>
		/// <param name="fCopy">常に false。</param>
		/// <returns>常に true。</returns>
		public static bool CutCopy(TestCase[] tests, bool fCut, bool fCopy)
		{
			if (fCut)
			{
				foreach (TestCase test in tests)
				{
					test.Remove();
				}
			}
			return true;
		}

		private void SetDataObject()
		{
			DataObject data = new DataObject(Format.Name, this);
			Clipboard.SetDataObject(data);
		}

		public static bool Paste(Element[] elements, bool fPaste)
		{
			if (elements == null || elements.Length == 0)
			{
				return false;
			}
			return Paste(elements[0], fPaste);
		}

		private static bool Paste(Element target, bool fPaste)
		{
			if (target == null)
			{
				return false;
			}
			IDataObject data = Clipboard.GetDataObject();
			// Mono returns no data object at all for an empty clipboard.
			if (data == null)
			{
				return false;
			}
			if (!fPaste)
			{
				// With fPaste false this only tests whether the clipboard holds data in this
				// format, without inserting anything.
				return data.GetDataPresent(Format.Name);
			}
			ClipboardManager mgr = (ClipboardManager)data.GetData(Format.Name);
			if (mgr == null)
			{
				return false;
			}
			return mgr.PasteCore(target, fPaste);
		}

		private bool PasteCore(Element target, bool fPaste)
		{
			Element[] eles = GetElements();
			if (eles == null)
			{
				return false;
			}
			// trailing is true when the target is the document's own end marker, where non-pattern
			// elements may not be placed.
			bool trailing = target is EndOfChildMarkerElement && target.Parent is Document;
			foreach (Element ele in eles)
			{
				if (ele is Pattern)
				{
					// A pasted Pattern goes before the pattern containing the target; if the
					// target is not inside one, it goes before the document's last child.
					Element last = target.Pattern;
					if (last == null)
					{
						Document doc = target as Document ?? (Document)target.Parent;
						last = doc.LastChild;
					}
					ele.InsertBefore(last);
				}
				else if (!(ele is EndOfChildMarkerElement))
				{
					if (trailing)
					{
						// ドキュメントの最後に貼り付けることはできません。
						return false;
					}
					if (fPaste)
					{
						ele.InsertBefore(target);
					}
				}
			}
			return true;
		}
	}
}
