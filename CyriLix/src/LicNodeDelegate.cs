/*
 * Handler run on one license XML node; every handler in Loader returns true.
 */
using System.Xml;

namespace CyriLix
{
	internal delegate bool LicNodeDelegate(XmlNode node);
}
