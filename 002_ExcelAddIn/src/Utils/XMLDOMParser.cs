/*
 * Fills a dictionary from an element's d children: the upper-cased, trimmed i is the key and the
 * prefix plus the trimmed n is the value, with the last duplicate winning.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace ExcelAddIn.Utils {
	public class XMLDOMParser {
		protected void parseNode( XElement element, Dictionary<string,string> dict, string prefix = "") {
			foreach( var ele in element.Elements( "d")) {
				string idx = ele.Attribute( "i").Value.ToUpper().Trim();
				string val = prefix + ele.Attribute( "n").Value.Trim();
				dict[idx] = val;
			}
		}
	}
}
