/*
 * Writes a JPK_VAT document from a CSV in which every data row shares one column set. Rows come in
 * a fixed order: the first gives the Naglowek header, the second the subject's identifiers and the
 * third its address. Sale rows follow, closed by a sale control row, and then purchase rows,
 * closed by a purchase control row. Each section reads its next row itself, and the purchase
 * section depends on whether the sale section used up the row that stopped it.
 */
using CsvHelper;
using System.Linq;
using System.Xml;

namespace Jpk.Conversion.Csv.Transforms
{
    using static TransformExtensions;

    internal class Vat1_10_Transform : TransformBase
    {
        /// <summary>
        /// Default namespace of the root JPK element, inherited by its unprefixed children.
        /// </summary>
        private const string DefaultNamespace = @"http://jpk.mf.gov.pl/wzor/2016/03/09/03094/";
        /// <summary>
        /// Bound to the etd prefix on the root; subject identifier and address elements use it.
        /// </summary>
        private const string EtdNamespace = @"http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/";

        /// <summary>
        /// Builds a new FormType on each access, so any comparison has to go by Code and Version.
        /// </summary>
        public override FormType SupportedFormType => new FormType("JPK_VAT (1)", "1-0");

        protected override void Transform(CsvReader reader, XmlWriter writer)
        {
            if (!Read(reader)) return;

            WriteHeader(reader, writer);

            // When a row is missing, output stops here with the root still open.
            if (!Read(reader)) return;

            // Podmiot1 spans two rows: identifiers from this one and the address from the next.
            writer.WriteStartElement("Podmiot1");
            WriteSubjectId(reader, writer);

            if (!Read(reader)) return;

            WriteSubjectAddress(reader, writer);
            writer.WriteEndElement();

            bool saleRowsWritten = WriteSaleRows(reader, writer);
            WritePurchaseRows(reader, writer, saleRowsWritten);
        }

        private void WriteHeader(CsvReader reader, XmlWriter writer)
        {
            // The root is never closed explicitly; the writer closes it on dispose.
            writer.WriteStartElement("JPK", DefaultNamespace);
            // Declares the etd prefix once on the root so that child elements in that namespace
            // reuse it.
            writer.WriteAttributeString("xmlns", "etd", null, EtdNamespace);

            writer.WriteStartElement("Naglowek");
            writer.WriteStartElement("KodFormularza");
            // These values come from the first data row, the same row FileRecognizer read them
            // from.
            writer.WriteAttributeString("wersjaSchemy", GetField(reader, "wersjaSchemy"));
            writer.WriteAttributeString("kodSystemowy", GetField(reader, "kodSystemowy"));
            writer.WriteString(GetField(reader, "KodFormularza"));
            writer.WriteEndElement();

            writer.WriteElementString("WariantFormularza", GetField(reader, "WariantFormularza"));
            writer.WriteElementString("CelZlozenia", GetField(reader, "CelZlozenia"));
            writer.WriteElementString("DataWytworzeniaJPK", GetField(reader, "DataWytworzeniaJPK"));
            writer.WriteElementString("DataOd", GetField(reader, "DataOd"));
            writer.WriteElementString("DataDo", GetField(reader, "DataDo"));
            writer.WriteElementString("DomyslnyKodWaluty", GetField(reader, "DomyslnyKodWaluty"));
            writer.WriteElementString("KodUrzedu", GetField(reader, "KodUrzedu"));
            writer.WriteEndElement();
        }

        private void WriteSubjectId(CsvReader reader, XmlWriter writer)
        {
            writer.WriteStartElement("IdentyfikatorPodmiotu");
            writer.WriteElementString("NIP", EtdNamespace, GetField(reader, "NIP"));
            writer.WriteElementString("PelnaNazwa", EtdNamespace, GetField(reader, "PelnaNazwa"));
            // REGON is left out when empty; NIP and PelnaNazwa are always written, even when
            // empty.
            writer.WriteOptionalElementString("REGON", EtdNamespace, GetField(reader, "REGON"));
            writer.WriteEndElement();
        }

        private void WriteSubjectAddress(CsvReader reader, XmlWriter writer)
        {
            // Ulica and NrLokalu are omitted when empty; the other address elements are always
            // written.
            writer.WriteStartElement("AdresPodmiotu");
            writer.WriteElementString("KodKraju", EtdNamespace, GetField(reader, "KodKraju"));
            writer.WriteElementString("Wojewodztwo", EtdNamespace, GetField(reader, "Wojewodztwo"));
            writer.WriteElementString("Powiat", EtdNamespace, GetField(reader, "Powiat"));
            writer.WriteElementString("Gmina", EtdNamespace, GetField(reader, "Gmina"));
            writer.WriteOptionalElementString("Ulica", EtdNamespace, GetField(reader, "Ulica"));
            writer.WriteElementString("NrDomu", EtdNamespace, GetField(reader, "NrDomu"));
            writer.WriteOptionalElementString("NrLokalu", EtdNamespace, GetField(reader, "NrLokalu"));
            writer.WriteElementString("Miejscowosc", EtdNamespace, GetField(reader, "Miejscowosc"));
            writer.WriteElementString("KodPocztowy", EtdNamespace, GetField(reader, "KodPocztowy"));
            writer.WriteElementString("Poczta", EtdNamespace, GetField(reader, "Poczta"));
            writer.WriteEndElement();
        }

        private bool WriteSaleRows(CsvReader reader, XmlWriter writer)
        {
            int written = 0;

            // A sale row needs a non-empty LpSprzedazy and an empty LiczbaWierszySprzedazy; the
            // first row that fails this ends the loop and stays current.
            while (Read(reader) && !string.IsNullOrEmpty(GetField(reader, "LpSprzedazy")) && string.IsNullOrEmpty(GetField(reader, "LiczbaWierszySprzedazy")))
            {
                writer.WriteStartElement("SprzedazWiersz");
                writer.WriteAttributeString("typ", GetField(reader, "typSprzedazy"));

                writer.WriteElementString("LpSprzedazy", GetField(reader, "LpSprzedazy"));
                // Sale dates are copied as they stand, unlike DataWplywuFaktury in purchase rows.
                writer.WriteOptionalElementString("DataSprzedazy", GetField(reader, "DataSprzedazy"));
                writer.WriteElementString("DataWystawienia", GetField(reader, "DataWystawienia"));
                writer.WriteElementString("NrDokumentu", GetField(reader, "NrDokumentu"));
                writer.WriteOptionalElementString("NazwaNabywcy", GetField(reader, "NazwaNabywcy"));
                writer.WriteOptionalElementString("AdresNabywcy", GetField(reader, "AdresNabywcy"));

                // Range(10, 29) yields 10 through 38, so columns K_10 to K_38 are written when
                // non-empty, with decimal commas turned into points.
                foreach (var fieldIndex in Enumerable.Range(10, 29))
                {
                    var name = $"K_{fieldIndex}";
                    writer.WriteOptionalElementString(name, GetDecimalField(reader, name));
                }

                writer.WriteEndElement();
                written++;
            }

            if (written > 0)
            {
                // The control values come from the row that ended the loop, whatever stopped it.
                WriteSaleControlRow(reader, writer);
            }

            // Tells WritePurchaseRows whether the current row was used as the sale control row.
            return written > 0;
        }

        private void WriteSaleControlRow(CsvReader reader, XmlWriter writer)
        {
            writer.WriteStartElement("SprzedazCtrl");
            writer.WriteElementString("LiczbaWierszySprzedazy", GetField(reader, "LiczbaWierszySprzedazy"));
            writer.WriteElementString("PodatekNalezny", GetDecimalField(reader, "PodatekNalezny"));
            writer.WriteEndElement();
        }

        private void WritePurchaseRows(CsvReader reader, XmlWriter writer, bool saleRowsWritten)
        {
            int written = 0;

            // If no sale row was written, the row that stopped the sale loop was not taken as a
            // control row: when it is a purchase row, it is the first one here; else it is skipped.
            bool unreadPurchaseRow = !saleRowsWritten && reader.Context.Record != null && !string.IsNullOrEmpty(GetField(reader, "LpZakupu"));
            // Same rule as for sales, using LpZakupu and LiczbaWierszyZakupow; after the first
            // pass, each iteration reads a fresh row.
            while ((unreadPurchaseRow || Read(reader)) && !string.IsNullOrEmpty(GetField(reader, "LpZakupu")) && string.IsNullOrEmpty(GetField(reader, "LiczbaWierszyZakupow")))
            {
                unreadPurchaseRow = false;
                writer.WriteStartElement("ZakupWiersz");
                writer.WriteAttributeString("typ", GetField(reader, "typZakupu"));

                writer.WriteElementString("LpZakupu", GetField(reader, "LpZakupu"));
                writer.WriteElementString("NazwaWystawcy", GetField(reader, "NazwaWystawcy"));
                writer.WriteElementString("AdresWystawcy", GetField(reader, "AdresWystawcy"));
                writer.WriteElementString("NrIdWystawcy", GetField(reader, "NrIdWystawcy"));
                writer.WriteElementString("NrFaktury", GetField(reader, "NrFaktury"));
                // The receipt date is normalized to yyyy-MM-dd when parseable and omitted when
                // empty.
                writer.WriteOptionalElementString("DataWplywuFaktury", GetDateField(reader, "DataWplywuFaktury"));

                // Range(42, 7) yields 42 through 48, giving columns K_42 to K_48.
                foreach (var fieldIndex in Enumerable.Range(42, 7))
                {
                    var name = $"K_{fieldIndex}";
                    writer.WriteOptionalElementString(name, GetDecimalField(reader, name));
                }

                writer.WriteEndElement();
                written++;
            }

            if (written > 0)
            {
                // As with sales, the row that ended the loop supplies the purchase control values.
                WritePurchaseControlRow(reader, writer);
            }
        }

        private void WritePurchaseControlRow(CsvReader reader, XmlWriter writer)
        {
            writer.WriteStartElement("ZakupCtrl");
            writer.WriteElementString("LiczbaWierszyZakupow", GetField(reader, "LiczbaWierszyZakupow"));
            writer.WriteElementString("PodatekNaliczony", GetDecimalField(reader, "PodatekNaliczony"));
            writer.WriteEndElement();
        }
    }
}
