/*
 * Turns a despatch note with its lines, the seller's e-invoicing settings, a fallback company name
 * and an optional buyer into a UBL-TR DespatchAdvice XML string. Build writes the header fields
 * first. It then appends, in this order, the supplier party, the delivery customer party, the
 * shipment and one DespatchLine per note line, using the small helpers for elements, parties,
 * shipment and unit codes. The only shared state is the three namespace constants, so each call is
 * independent. The result is the XML declaration text followed by the root element text.
 */
using System;
using System.Globalization;
using System.Xml.Linq;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.EInvoicing.TR
{
    /// <summary>
    /// İrsaliyeyi UBL-TR DespatchAdvice (e-İrsaliye) XML'ine çevirir.
    /// İmza eklemez.
    /// </summary>
    public static class DespatchUblBuilder
    {
        /// <summary>
        /// Da is the root's default namespace; the cac and cbc prefixes are declared on the root,
        /// so every child element is written with those prefixes instead of repeating the
        /// namespace.
        /// </summary>
        static readonly XNamespace Da  = "urn:oasis:names:specification:ubl:schema:xsd:DespatchAdvice-2";
        static readonly XNamespace Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        static readonly XNamespace Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";

        public static string Build(DespatchNoteMaster d,
            EInvoicingSettings seller, string companyName, Customer buyer)
        {
            // e-İrsaliye ETTN = benzersiz UUID. Belgede kayıtlıysa o kullanılır, yoksa yenisi üretilir.
            string uuid = string.IsNullOrWhiteSpace(d.Ettn) ? Guid.NewGuid().ToString() : d.Ettn;
            // A year of 2000 or earlier falls back to today's date, for example a default DateTime
            // with year 1.
            string date = (d.DespatchDate.Year > 2000 ? d.DespatchDate : DateTime.Today).ToString("yyyy-MM-dd");
            string time = NormalizeTime(d.ActualDespatchTime);

            // Child order here is the output order. NoteOrNull returns null for blank notes, and
            // XElement skips null content, so no empty Note element is written.
            XElement root = new XElement(Da + "DespatchAdvice",
                new XAttribute(XNamespace.Xmlns + "cac", Cac.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "cbc", Cbc.NamespaceName),
                C(Cbc, "UBLVersionID", "2.1"),
                C(Cbc, "CustomizationID", "TR1.2"),
                C(Cbc, "ProfileID", "TEMELIRSALIYE"),
                C(Cbc, "ID", d.DespatchNo),
                C(Cbc, "CopyIndicator", "false"),
                C(Cbc, "UUID", uuid),
                C(Cbc, "IssueDate", date),
                C(Cbc, "IssueTime", time),
                C(Cbc, "DespatchAdviceTypeCode", "SEVK"),
                NoteOrNull(d.Notes));

            // When seller is null, every seller field passes null and the name falls back to
            // companyName.
            string sellerName = !string.IsNullOrWhiteSpace(seller?.CompanyTitle) ? seller.CompanyTitle : companyName;
            // A blank code or "TR" becomes "Türkiye"; any other code passes through unchanged, for
            // example "DE" stays "DE".
            string sellerCountry = string.IsNullOrWhiteSpace(seller?.CountryCode) || seller?.CountryCode == "TR" ? "Türkiye" : seller?.CountryCode;
            root.Add(new XElement(Cac + "DespatchSupplierParty",
                BuildParty(sellerName, seller?.TaxpayerNumber, seller?.TaxOffice, seller?.PostalCode,
                           seller?.Address, seller?.District, seller?.City, sellerCountry, seller?.MersisNo)));

            // The buyer's TradeLicenceNo is used as its tax ID. Tax office, postal zone and Mersis
            // are passed as null, so those elements are never written for the buyer.
            root.Add(new XElement(Cac + "DeliveryCustomerParty",
                BuildParty(d.CustomerName, buyer?.TradeLicenceNo, null,
                           null, buyer?.Address, buyer?.Ilce, buyer?.Sehir, buyer?.Country ?? "Türkiye", null)));

            root.Add(BuildShipment(d));

            // Line IDs are 1-based positions in the enumeration order of d.Lines.
            int lineNo = 1;
            foreach (DespatchNoteLine l in d.Lines)
            {
                // SellersItemIdentification is left out when ProductCode is null or empty.
                root.Add(new XElement(Cac + "DespatchLine",
                    C(Cbc, "ID", lineNo.ToString()),
                    new XElement(Cbc + "DeliveredQuantity",
                        new XAttribute("unitCode", MapUnit(l.Unit)),
                        Num(l.Quantity)),
                    OrderLineRefOrNull(l),
                    new XElement(Cac + "Item",
                        C(Cbc, "Name", l.ProductName),
                        string.IsNullOrEmpty(l.ProductCode)
                            ? null
                            : new XElement(Cac + "SellersItemIdentification", C(Cbc, "ID", l.ProductCode)))));
                lineNo++;
            }

            XDocument doc = new XDocument(
                new XDeclaration("1.0", "UTF-8", null),
                root);

            // XDocument.ToString omits the declaration, so the declaration text is joined to the
            // root text by hand.
            return doc.Declaration + Environment.NewLine + root.ToString();
        }

        static XElement C(XNamespace ns, string name, string value)
        {
            // A null value becomes an empty string, so the element is still written, as an empty
            // element.
            return new XElement(ns + name, value ?? string.Empty);
        }

        static XElement NoteOrNull(string note)
        {
            return string.IsNullOrWhiteSpace(note) ? null : C(Cbc, "Note", note);
        }

        /// <summary>
        /// For example, 12.5 gives "12.5", 3.0 gives "3" and 0.1234567 gives "0.123457", regardless
        /// of the current culture.
        /// </summary>
        static string Num(double v)
        {
            // UBL ondalık: nokta ayırıcı, en fazla 6 hane, gereksiz sıfırsız.
            return v.ToString("0.######", CultureInfo.InvariantCulture);
        }

        static string NormalizeTime(string t)
        {
            if (string.IsNullOrWhiteSpace(t)) return "00:00:00";
            // "08:30" becomes "08:30:00"; any other length passes unchanged, for example
            // "08:30:15".
            return t.Length == 5 ? t + ":00" : t; // HH:mm → HH:mm:ss
        }

        static XElement OrderLineRefOrNull(DespatchNoteLine l)
        {
            // OrderLine is only written when an order number is present.
            if (string.IsNullOrEmpty(l.OrderNo)) return null;
            return new XElement(Cac + "OrderLineReference",
                C(Cbc, "LineID", l.OrderLine.ToString()),
                new XElement(Cac + "OrderReference", C(Cbc, "ID", l.OrderNo)));
        }

        static XElement BuildParty(string name, string taxId, string taxOffice,
            string postalZone, string street, string subdivision, string city, string country,
            string mersis)
        {
            // Vergi kimliği doluysa VKN_TCKN şemasıyla party ID olarak eklenir.
            XElement party = new XElement(Cac + "Party");
            // The children are added in this order: identifications, name, postal address, then
            // tax scheme.
            if (!string.IsNullOrWhiteSpace(taxId))
            {
                party.Add(new XElement(Cac + "PartyIdentification",
                    new XElement(Cbc + "ID", new XAttribute("schemeID", "VKN_TCKN"), taxId)));
            }
            // Mersis doluysa ayrıca MERSISNO şemasıyla party ID olarak eklenir.
            if (!string.IsNullOrWhiteSpace(mersis))
            {
                party.Add(new XElement(Cac + "PartyIdentification",
                    new XElement(Cbc + "ID", new XAttribute("schemeID", "MERSISNO"), mersis)));
            }
            party.Add(new XElement(Cac + "PartyName", C(Cbc, "Name", name)));

            XElement addr = new XElement(Cac + "PostalAddress");
            if (!string.IsNullOrWhiteSpace(street)) addr.Add(C(Cbc, "StreetName", street));
            if (!string.IsNullOrWhiteSpace(subdivision)) addr.Add(C(Cbc, "CitySubdivisionName", subdivision));
            if (!string.IsNullOrWhiteSpace(city)) addr.Add(C(Cbc, "CityName", city));
            if (!string.IsNullOrWhiteSpace(postalZone)) addr.Add(C(Cbc, "PostalZone", postalZone));
            // Country is always written; a blank value defaults to "Türkiye".
            addr.Add(new XElement(Cac + "Country",
                C(Cbc, "Name", string.IsNullOrWhiteSpace(country) ? "Türkiye" : country)));
            party.Add(addr);

            if (!string.IsNullOrWhiteSpace(taxOffice))
            {
                party.Add(new XElement(Cac + "PartyTaxScheme",
                    new XElement(Cac + "TaxScheme", C(Cbc, "Name", taxOffice))));
            }

            return party;
        }

        static XElement BuildShipment(DespatchNoteMaster d)
        {
            XElement ship = new XElement(Cac + "Shipment",
                C(Cbc, "ID", "1"));

            // ActualDespatchDate is used when it is set; otherwise the same fallback as IssueDate
            // applies.
            DateTime actual = d.ActualDespatchDate ?? (d.DespatchDate.Year > 2000 ? d.DespatchDate : DateTime.Today);
            XElement delivery = new XElement(Cac + "Delivery",
                C(Cbc, "ActualDeliveryDate", actual.ToString("yyyy-MM-dd")));
            if (!string.IsNullOrWhiteSpace(d.DeliveryAddress))
            {
                delivery.Add(new XElement(Cac + "DeliveryAddress",
                    C(Cbc, "StreetName", d.DeliveryAddress),
                    new XElement(Cac + "Country", C(Cbc, "Name", "Türkiye"))));
            }
            ship.Add(delivery);

            // A ShipmentStage is built if any of these three fields is non-blank. A missing plate
            // is written as an empty LicensePlateID.
            if (!string.IsNullOrWhiteSpace(d.CarrierName) || !string.IsNullOrWhiteSpace(d.VehiclePlate)
                || !string.IsNullOrWhiteSpace(d.DriverName))
            {
                XElement stage = new XElement(Cac + "ShipmentStage");
                XElement transport = new XElement(Cac + "TransportMeans",
                    new XElement(Cac + "RoadTransport",
                        C(Cbc, "LicensePlateID", d.VehiclePlate ?? string.Empty)));
                stage.Add(transport);

                if (!string.IsNullOrWhiteSpace(d.DriverName))
                {
                    // The name is split at the first space into at most two parts: "Ali Veli Can"
                    // gives FirstName "Ali" and FamilyName "Veli Can", and a single word gives an
                    // empty FamilyName.
                    string[] parts = (d.DriverName ?? "").Trim().Split(' ', 2);
                    stage.Add(new XElement(Cac + "DriverPerson",
                        C(Cbc, "FirstName", parts.Length > 0 ? parts[0] : ""),
                        C(Cbc, "FamilyName", parts.Length > 1 ? parts[1] : "")));
                }

                // The stage is inserted before Delivery inside Shipment, so it comes first in the
                // output even though Delivery was added earlier.
                delivery.AddBeforeSelf(stage);
            }

            return ship;
        }

        static string MapUnit(string unit)
        {
            if (string.IsNullOrWhiteSpace(unit)) return "C62"; // UN "Adet"
            // Input is trimmed and upper-cased with invariant rules, so "kg" and " Kg " both map
            // to KGM. The dotted-capital cases only match input that already contains "İ".
            switch (unit.Trim().ToUpperInvariant())
            {
                case "KG":
                case "KGM":
                case "KİLO":
                case "KILO":
                    return "KGM";
                case "TON":
                    return "TNE";
                case "LT":
                case "LİTRE":
                case "LITRE":
                    return "LTR";
                case "MT":
                case "METRE":
                case "M":
                    return "MTR";
                case "M2":
                case "METREKARE":
                    return "MTK";
                case "M3":
                case "METREKÜP":
                    return "MTQ";
                case "PK":
                case "PAKET":
                    return "PK";
                case "KOLİ":
                case "KOLI":
                    return "BX";
                case "AD":
                case "PCS":
                case "ADET":
                // Unknown units fall back to C62, the same as a piece count, for example "Kutu"
                // gives C62.
                default:
                    return "C62";
            }
        }
    }
}
