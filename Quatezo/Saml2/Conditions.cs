/*
 * Holds the validity window of an assertion and its list of condition children. The window can be
 * built empty, from a span around the current UTC time, from explicit bounds, or by parsing XML.
 * DateTime.MinValue for NotBefore and DateTime.MaxValue for NotOnOrAfter mean an open bound.
 * GetXml leaves an open bound out of the XML, and IsWithinTimePeriod checks the current UTC time
 * against the window.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Quatezo.Saml;

namespace Quatezo.Saml2
{
    public class Conditions : Saml.SamlObject
    {
        /// <summary>
        /// The list is created once and never replaced, and ConditionsList hands out this same
        /// list, so callers add or remove conditions through it.
        /// </summary>
        readonly private IList<Condition> conditions;

        private DateTime notBefore;
        private DateTime notOnOrAfter;



        public Conditions()
            : base(null)
        {
            // MinValue and MaxValue stand for "no bound", so GetXml writes no attribute for them.
            notBefore = DateTime.MinValue;
            notOnOrAfter = DateTime.MaxValue;
            conditions = new List<Condition>();
        }


        public Conditions(TimeSpan timeSpan)
            : base(null)
        {
            notBefore = DateTime.MinValue;
            notOnOrAfter = DateTime.MaxValue;
            conditions = new List<Condition>();

            // The timestamps use UTC time
            DateTime currentTimeUtc = DateTime.UtcNow;
            // With a timeSpan of 5 minutes at 12:00 UTC, the window is 11:55 to 12:05. A negative
            // span gives a window whose start is after its end, so no time falls within it.
            notBefore = currentTimeUtc.Subtract(timeSpan);
            notOnOrAfter = currentTimeUtc.Add(timeSpan);
        }


        public Conditions(XmlElement xmlElement)
            : base(xmlElement)
        {
            notBefore = DateTime.MinValue;
            notOnOrAfter = DateTime.MaxValue;
            conditions = new List<Condition>();

            if (!IsValid(xmlElement))
            {
                throw new Saml.SamlException(Saml.SamlExceptionStatus.XmlIsNotConditions);
            }

            if (xmlElement.HasAttribute("NotBefore"))
            {
                notBefore = Support.StringToDate(xmlElement.GetAttribute("NotBefore").Trim());
            }

            if (xmlElement.HasAttribute("NotOnOrAfter"))
            {
                notOnOrAfter = Support.StringToDate(xmlElement.GetAttribute("NotOnOrAfter").Trim());
            }

            // Children of other types are not kept, so GetXml does not write them back. Known
            // children keep their document order.
            foreach (XmlNode xmlNode in xmlElement.ChildNodes)
            {
                if (xmlNode is XmlElement)
                {
                    XmlElement xmlChildElement = (XmlElement)xmlNode;

                    // A condition child is either a Audience Restriction, One Time Use or Proxy Restriction.

                    if (AudienceRestriction.IsValid(xmlChildElement))
                    {
                        conditions.Add(new AudienceRestriction(xmlChildElement));
                    }
                    else if (OneTimeUse.IsValid(xmlChildElement))
                    {
                        conditions.Add(new OneTimeUse(xmlChildElement));
                    }
                    else if (ProxyRestriction.IsValid(xmlChildElement))
                    {
                        conditions.Add(new ProxyRestriction(xmlChildElement));
                    }
                }
            }
        }


        public Conditions(DateTime notBefore, DateTime notOnOrAfter)
            : base(null)
        {
            this.notBefore = DateTime.MinValue;
            this.notOnOrAfter = DateTime.MaxValue;
            conditions = new List<Condition>();

            // Passing MinValue or MaxValue leaves that bound open.
            this.notBefore = notBefore;
            this.notOnOrAfter = notOnOrAfter;
        }


        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("Conditions") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
        }


        public bool IsWithinTimePeriod()
        {
            // The timestamps use UTC time
            DateTime currentTimeUtc = DateTime.UtcNow;

            // The sentinels need no special case here, because no time is before MinValue and no
            // time reaches MaxValue. NotOnOrAfter is exclusive: a time equal to it fails.
            if (currentTimeUtc < notBefore)
            {
                return false;
            }

            if (currentTimeUtc >= notOnOrAfter)
            {
                return false;
            }

            return true;
        }


        public bool IsWithinTimePeriod(TimeSpan clockSkew)
        {
            // The timestamps use UTC time
            DateTime currentTimeUtc = DateTime.UtcNow;

            // The sentinel checks come first because MinValue minus the skew, or MaxValue plus it,
            // would go out of DateTime's range and throw. For example, take NotBefore 12:00,
            // NotOnOrAfter 12:10 and a skew of 2 minutes: 11:59 passes, and any time from 12:12 on
            // fails.
            if (notBefore != DateTime.MinValue && currentTimeUtc < notBefore - clockSkew)
            {
                return false;
            }

            if (notOnOrAfter != DateTime.MaxValue && currentTimeUtc >= notOnOrAfter + clockSkew)
            {
                return false;
            }

            return true;
        }


        public override XmlElement GetXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("saml", "Conditions", "urn:oasis:names:tc:SAML:2.0:assertion");

            // The bounds are written only when they are set, so a parsed element without these
            // attributes is written back without them.
            if (notBefore != DateTime.MinValue)
            {
                xmlElement.SetAttribute("NotBefore", Support.DateToString(notBefore));
            }

            if (notOnOrAfter != DateTime.MaxValue)
            {
                xmlElement.SetAttribute("NotOnOrAfter", Support.DateToString(notOnOrAfter));
            }

            foreach (Condition condition in conditions)
            {
                xmlElement.AppendChild(condition.GetXml(xmlDocument));
            }

            return xmlElement;
        }


        public IList<Condition> ConditionsList
        {
            get { return conditions; }
        }


        public DateTime NotBefore
        {
            get { return notBefore; }
            set { notBefore = value; }
        }


        public DateTime NotOnOrAfter
        {
            get { return notOnOrAfter; }
            set { notOnOrAfter = value; }
        }
    }
}
