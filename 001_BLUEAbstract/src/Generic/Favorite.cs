/*
 * Holds a saved favourite made of an item id, an item type and a favourite type, plus an optional
 * embedded copy of the item itself. It reads and writes a compact XML form: an f element whose x
 * attribute holds the compact type and whose o attribute holds id, numeric item type and favourite
 * type separated by commas, with an optional o child element carrying the item's own XML.
 * parseXMLNode and ToXmlString mirror each other, and both pick the embedded item's class from
 * ItemTyp. The short JSON names _f1 to _f4 keep serialized output small.
 */
using BLUE.Abstract.Briefcase;
using BLUE.Abstract.ChairSide;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using System;
using System.Text;
using System.Xml;

namespace BLUE.Abstract.Generic
{
    public class Favorite
    {
        [Newtonsoft.Json.JsonProperty("_f2")]
        public ItemType ItemTyp;
        [Newtonsoft.Json.JsonProperty("_f3")]
        public int FavTyp;
        /// <summary>
        /// Starts at -1, so a Favorite built empty or from an empty string points at no item.
        /// Parsing overwrites it, with 0 when the id text is not a number.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("_f1")]
        public int ItemId = -1;
        /// <summary>
        /// Holds the embedded item, whose class must match ItemTyp. ToXmlString casts it according
        /// to ItemTyp, and a mismatched class throws inside its try block and is logged.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("_f4")]
        public object ItemObj;

        public Favorite()
        {
        }

        public Favorite(int iItemId, ItemType iItemTyp)
        {
            ItemId = iItemId;
            ItemTyp = iItemTyp;
        }

        /// <summary>
        /// An empty string leaves every field at its default. Malformed XML or a missing attribute
        /// is logged and not rethrown, so the caller can get a partly filled object.
        /// </summary>
        public Favorite(string iXmlString)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument _xmlDocument = new XmlDocument();
                    _xmlDocument.LoadXml(iXmlString);
                    parseXMLNode(_xmlDocument.DocumentElement);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("Favorite", "BLUE", ex);
            }
        }

        /// <summary>
        /// Unlike the string constructor, this one lets parsing exceptions reach the caller.
        /// </summary>
        public Favorite(XmlNode iXmlNode)
        {
            parseXMLNode(iXmlNode);
        }

        private void parseXMLNode(XmlNode iNode)
        {
            short _itemTyp = 0;
            // Only the difference between Off and any other compact type matters below.
            CompactType _cType = (CompactType)Convert.ToInt32(iNode.Attributes["x"].Value);
            // The o attribute needs at least three comma parts, and fewer throws an index error. A
            // part that is not a number yields 0, because TryParse sets its out value to 0 on
            // failure.
            string[] arrSource = iNode.Attributes["o"].Value.Split(',');
            int.TryParse(arrSource[0], out ItemId);
            short.TryParse(arrSource[1], out _itemTyp);
            int.TryParse(arrSource[2], out FavTyp);
            ItemTyp = (ItemType)_itemTyp;

            // With Off no embedded item is read, even if an o child element is present.
            if (_cType != CompactType.Off)
            {
                string _subXml = iNode["o"].InnerXml;

                if (_subXml != "")
                {
                    // A type not listed here leaves ItemObj null. TreatmentSmartForm and SmartForm
                    // share the SmartForm class.
                    switch (ItemTyp)
                    {
                        case ItemType.Presentation:
                            ItemObj = new PPresentation(_subXml);
                            break;
                        case ItemType.MedProduct:
                            ItemObj = new MedProduct(_subXml, XmlStringTypes.Db);
                            break;
                        case ItemType.Patient:
                            ItemObj = new Client(_subXml, XmlStringTypes.Db);
                            break;
                        case ItemType.NoteTemplate:
                            ItemObj = new NoteTemplate(_subXml, XmlStringTypes.Db);
                            break;
                        case ItemType.ServiceCode:
                            ItemObj = new Financial.ServiceCode(_subXml, XmlStringTypes.Db);
                            break;
                        case ItemType.TreatmentSmartForm:
                        case ItemType.SmartForm:
                            ItemObj = new SmartForm(_subXml, XmlStringTypes.Db);
                            break;
                        default:
                            ItemObj = null;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Partial is the default, so the o child element is included.
        /// </summary>
        public String ToXmlString()
        {
            return ToXmlString(CompactType.Partial);
        }
        public String ToXmlString(CompactType iCompact)
        {
            StringBuilder _sb = new StringBuilder();
            try
            {
                // For example, ItemId 42 and FavTyp 0 give an o attribute of 42, then the numeric
                // item type, then 0, in the order parseXMLNode reads them.
                _sb.Append("<f x='" + ((Int16)iCompact).ToString()
                        + "' o='" + ItemId.ToString() + "," + ((short)ItemTyp).ToString() + "," + FavTyp.ToString() + "'>");

                // With Off only the attributes are written. Otherwise the o element is always
                // written, and it stays empty when ItemObj is null or its type is not listed.
                if (iCompact != CompactType.Off)
                {
                    _sb.Append("<o>");

                    if (ItemObj != null)
                    {
                        switch (ItemTyp)
                        {
                            case ItemType.Presentation:
                                // Each embedded item is written with CompactType.Off.
                                _sb.Append(((PPresentation)ItemObj).ToXmlString(CompactType.Off));
                                break;
                            case ItemType.MedProduct:
                                _sb.Append(((MedProduct)ItemObj).ToXmlString(CompactType.Off));
                                break;
                            case ItemType.Patient:
                                _sb.Append(((Client)ItemObj).ToXmlString(CompactType.Off));
                                break;
                            case ItemType.NoteTemplate:
                                _sb.Append(((NoteTemplate)ItemObj).ToXmlString(CompactType.Off));
                                break;
                            case ItemType.ServiceCode:
                                _sb.Append(((BLUE.Abstract.Financial.ServiceCode)ItemObj).ToXmlString(CompactType.Off));
                                break;
                            case ItemType.TreatmentSmartForm:
                            case ItemType.SmartForm:
                                _sb.Append(((SmartForm)ItemObj).ToXmlString(CompactType.Off));
                                break;
                        }
                    }

                    _sb.Append("</o>");
                }

                _sb.Append("</f>");
            }
            catch (Exception ex)
            {
                // After logging, whatever text was built so far is still returned.
                LogDAO.Write("Favorite.ToXmlString", "BLUE", ex);
            }
            return _sb.ToString();
        }

        /// <summary>
        /// Returns only the type name, not the id.
        /// </summary>
        public override string ToString()
        {
            return ItemTyp.ToString();
        }
    }
}
