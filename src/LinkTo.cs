/*
 * Pairs a LinkType with its link string, both set by the constructor.
 */
using System;

public class LinkTo {
	public LinkType type;
	public string link;

	public LinkTo (LinkType _type, string _link) {
		type = _type;
		link = _link;
	}
}
