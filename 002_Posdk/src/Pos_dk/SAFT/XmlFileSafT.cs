/*
 * Builds a Danish SAF-T cash register audit file as XML for the date range and license string
 * given to the constructor, and saves it to a folder. GenerateXmlFile creates the root element,
 * adds the header and then the company section. The company section's builders each query the data
 * layer in turn and nest their results: customers and suppliers, VAT codes, periods, employees,
 * articles, event types, and a location holding one cash register per computer with its events and
 * cash transactions. Z and X report events expand into a full report built from further
 * per-register queries. Every element uses one namespace, and company and country details come
 * from the shared GlobalInfo state, which must already be loaded. The file is written only after
 * the whole tree is built, so a failure anywhere writes nothing and is logged and shown to the
 * user.
 */
using Pos_dk.Enums;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Repository;
using Pos_dk.Models.SAFT;
using Pos_dk.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Globalization;

namespace Pos_dk.SAFT
{
    /// <summary>
    /// Holds the export range and license for one file; the builder methods read these fields and
    /// GlobalInfo rather than taking them as arguments, so one instance describes one export.
    /// </summary>
    public class XmlFileSafT
    {
        /// <summary>
        /// Start of the export range; it feeds the header's fiscal year and startDate and bounds
        /// the period, computer, event and cash transaction queries.
        /// </summary>
        private DateTime _from;
        /// <summary>
        /// End of the export range, used alongside _from in the same places; the header writes it
        /// as endDate.
        /// </summary>
        private DateTime _to;
        /// <summary>
        /// Data access object created once per instance and used by every query in the export; the
        /// builders await it one call at a time, never in parallel.
        /// </summary>
        private readonly GetData _getData;
        /// <summary>
        /// License string written into the header comment, into each Z/X report's registerID and
        /// into any generated payment reference.
        /// </summary>
        private string _evmeBexPosLicense;
        /// <summary>
        /// Namespace applied to every element the builders create, so the whole tree sits in the
        /// default namespace that the root element's name establishes.
        /// </summary>
        private readonly XNamespace d1 = (XNamespace)"urn:StandardAuditFile-Taxation-CashRegister:DK";


        /// <summary>
        /// Only stores the arguments; no query runs until GenerateXmlFile is awaited, and the range
        /// is not checked here.
        /// </summary>
        public XmlFileSafT(DateTime from, DateTime to, string evmeBexPosLicense)
        {
            _from = from;
            _to = to;
            _getData = new GetData();
            _evmeBexPosLicense = evmeBexPosLicense;
        }

        /// <summary>
        /// Writes the file into the folder given by path and completes once it is saved or an error
        /// has been reported; exceptions are not passed on, so the caller sees a completed task
        /// either way.
        /// </summary>
        public async Task GenerateXmlFile(string path)
        {
            try
            {
                // The schema-instance namespace gets the xsi prefix so that the schemaLocation
                // attribute can point the file at its XSD.
                XNamespace d2 = "http://www.w3.org/2001/XMLSchema-instance";

                // The root declares the xsi and doc prefixes; its own name uses d1, which becomes
                // the default namespace of the saved file.
                XElement rootElement = new XElement(d1 + "auditfile",
                                                     new XAttribute(XNamespace.Xmlns + "xsi", d2),
                                                     new XAttribute(d2 + "schemaLocation",
                                                     "urn:StandardAuditFile-Taxation-CashRegister:DK DANISH_SAF-T_Cash_Register_Schema_v_1.00.xsd"),
                                                     new XAttribute(XNamespace.Xmlns + "doc", "urn:schema-extensions:documentation"));

                // Header is built synchronously before the company section, so its creation time
                // is taken before any of the data queries run.
                rootElement.Add(Header());
                // Company awaits every data query of the export; an exception from any of them
                // jumps to the catch before anything is saved.
                rootElement.Add(await Company());
                XDocument xmlDoc = new XDocument(rootElement);
                // The name joins the folder with a backslash, the company CVR and the local time;
                // for example, CVR 12345678 at 14:03:09 on 2 May 2024 gives 'SAF-T Cash
                // Register_12345678_20240502140309_1_1.xml'. Two exports in the same second for
                // the same CVR get the same name, and Save overwrites the earlier file.
                xmlDoc.Save(path + "\\" + "SAF-T Cash Register_" + GlobalInfo.CompanyInfo.CVR + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + "_1_1.xml");

            }
            catch (Exception ex)
            {
                // Only the exception message is logged and shown; the stack trace is not kept.
                GlobalInfo.WriteLog("GenerateXmlFile", "XmlFileSafT", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        #region Logic

        private XElement Annotation()
        {
            XElement root = new XElement(d1 + "annotation");

            XElement documentation = new XElement(d1 + "documentation",                
                 new XElement(d1 + "Title", "Danish SAF-T Cash Register data"),
                 new XElement(d1 + "Copyright", "UFST"),
                 new XElement(d1 + "Version", new XElement(d1 + "Number", "1.1"), new XElement(d1 + "Status", "Finalized")),
                 new XElement(d1 + "Author", "Danish Tax Authority"),
                 new XElement(d1 + "BasedOn", "Auditfile afregningssystermerne (XAA) 3.1\r\nDanish_SAF-T_Cash_Register_Schema_v_1.00"),
                 new XElement(d1 + "note", @"See documents Documentation, Technical description and code lists for information about the content of the various elements and use of code lists."),
                 new XElement(d1 + "ModificationDate", "2023-06-01"));

            root.Add(documentation);
            return root;
        }

        private XElement Auditfile()
        {
            return null;
        }

        /// <summary>
        /// Builds the header with the export range, currency, creation time and software details;
        /// everything here is synchronous and reads GlobalInfo.
        /// </summary>
        private XElement Header()
        {           

            // One timestamp feeds both dateCreated and timeCreated, so the two values cannot
            // straddle midnight.
            DateTime createdDate = DateTime.Now;

            // A range inside one year gives, for example, '2024'; 1 Dec 2023 to 31 Jan 2024 gives
            // '2023-2024'.
            var fiscalYear = "";
            if (_from.Year != _to.Year)
                fiscalYear = $"{_from.Year}-{_to.Year}";
            else
                fiscalYear = $"{_from.Year}";

            // The software version is the file version of the running assembly; Version's
            // constructor throws if that string is missing or not a dotted number, which aborts
            // the whole export.
            Version version = new Version(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);

            // curCode looks up the company's country in GlobalInfo.Countries; if no entry has that
            // Id, FirstOrDefault returns null and the property access throws.
            return new XElement(d1 + "header",
                new XElement(d1 + "fiscalYear", fiscalYear),
                new XElement(d1 + "startDate", $"{_from.ToString("yyyy-MM-dd")}"),
                new XElement(d1 + "endDate", $"{_to.ToString("yyyy-MM-dd")}"),
                new XElement(d1 + "curCode", GlobalInfo.Countries.FirstOrDefault(x => x.Id == GlobalInfo.CompanyInfo.CountryId).CountryCurrency),
                new XElement(d1 + "dateCreated", $"{createdDate.ToString("yyyy-MM-dd")}"),
                new XElement(d1 + "timeCreated", $"{createdDate.ToString("HH:mm:ss")}"),
                new XElement(d1 + "softwareDesc", GlobalInfo.EvmeBexPosName),
                new XElement(d1 + "softwareVersion", version),
                new XElement(d1 + "softwareCompanyName", "EvmeBex I/S"),
                new XElement(d1 + "auditfileVersion", "1.0"),
                new XElement(d1 + "headerComment", _evmeBexPosLicense),
                new XElement(d1 + "userID", GlobalInfo.UserId)
                );
        }

        private async Task<XElement> AuditfileSender()
        {
            var postalAddress = await _getData.CompanyInformationPostalAsync();
            AddressModel postal = new AddressModel()
            {
                Number = postalAddress.Number,
                AdditionalAddressDetails = postalAddress.AdditionalAddressDetails,
                City = postalAddress.City,
                Region = postalAddress.Region,
                Building = postalAddress.Building,
                Country = GlobalInfo.Countries.FirstOrDefault(x => x.Id == postalAddress.CountryId).CountryCode,
                PostalCode = postalAddress.PostalCode,
                Streetname = postalAddress.Streetname
            };

            AddressModel address = new AddressModel()
            {
                Number = GlobalInfo.CompanyInfo.Number,
                AdditionalAddressDetails = GlobalInfo.CompanyInfo.AdditionalAddressDetails,
                City = GlobalInfo.CompanyInfo.City,
                Region = GlobalInfo.CompanyInfo.Region,
                Building = GlobalInfo.CompanyInfo.Building,
                Country = GlobalInfo.Countries.FirstOrDefault(x => x.Id == GlobalInfo.CompanyInfo.CountryId).CountryCode,
                PostalCode = GlobalInfo.CompanyInfo.Postnr,
                Streetname = GlobalInfo.CompanyInfo.Adresse
            };

            return new XElement(d1 + "auditfileSender",
                               new XElement(d1 + "companyIdent", GlobalInfo.CompanyInfo.CVR),
                               new XElement(d1 + "companyName", GlobalInfo.CompanyInfo.Navn),
                               new XElement(d1 + "taxRegistrationCountry", "DK"),
                               new XElement(d1 + "taxRegIdent", GlobalInfo.CompanyInfo.CVR),
                               StreetAddress(address),
                               PostalAddress(postal)
                );
        }

        /// <summary>
        /// Assembles the company section. The awaits run one after another in argument order, which
        /// is also the order of the child elements in the output, so moving an argument moves the
        /// element in the file.
        /// </summary>
        private async Task<XElement> Company()
        {
            // The street address comes from GlobalInfo.CompanyInfo, while the postal address is
            // fetched from the data layer, so the two can differ.
            return new XElement(d1 + "company",
                       new XElement(d1 + "companyIdent", GlobalInfo.CompanyInfo.CVR),
                       new XElement(d1 + "companyName", GlobalInfo.CompanyInfo.Navn),
                       new XElement(d1 + "taxRegistrationCountry", GlobalInfo.Countries.FirstOrDefault(x => x.Id == GlobalInfo.CompanyInfo.CountryId).CountryCode),
                       new XElement(d1 + "taxRegIdent", GlobalInfo.CompanyInfo.CVR),
                       CompanyStreetAddressElement(),
                       await CompanyPostalAddressElement(),

                       await CustomersSuppliers(),
                       await VatCodeDetails(),
                       await Periods(),
                       await Employees(),
                       await Articles(),
                       await Basics(),

                       await Location()
                       );
        }

        /// <summary>
        /// Wraps customers followed by suppliers in one element; each method returns a list, and
        /// LINQ to XML adds the list items as direct children rather than as a nested element.
        /// </summary>
        private async Task<XElement> CustomersSuppliers()
        {
            return new XElement(d1 + "customersSuppliers", await Customers(), await Suppliers());
        }

        /// <summary>
        /// Produces one customerSupplier entry per customer, tagged with the enum member name
        /// 'Customer'; an empty customer list simply adds no children.
        /// </summary>
        private async Task<List<XElement>> Customers()
        {
            List<XElement> xElements = new List<XElement>();
            foreach (var item in (await _getData.CustomersAsync()))
            {
                AddressModel address = new AddressModel() { City = item.City, PostalCode = item.PostalCode, Streetname = item.Address};
                // Only the ID, name and type are written; the customer's address does not appear
                // in the entry.
                xElements.Add(
                    new XElement(d1 + "customerSupplier",
                        new XElement(d1 + "custSupID", item.CustomerId),
                        new XElement(d1 + "custSupName", item.Name),
                        new XElement(d1 + "custSupType", SupportedSAFTCustSupType.Customer.ToString())
                    )
                );
            }
            return xElements;
        }

        /// <summary>
        /// Same shape as Customers, but the ID comes from the supplier's Id property and the type
        /// is 'Supplier'; entries from both lists share the custSupID element and are told apart by
        /// custSupType.
        /// </summary>
        private async Task<List<XElement>> Suppliers()
        {
            List<XElement> xElements = new List<XElement>();
            foreach (var item in (await _getData.SuppliersAsync("")))
            {
                AddressModel address = new AddressModel() { City = item.City, PostalCode = item.PostalCode, Streetname = item.Address };
                xElements.Add(
                    new XElement(d1 + "customerSupplier",
                        new XElement(d1 + "custSupID", item.Id),
                        new XElement(d1 + "custSupName", item.Name),
                        new XElement(d1 + "custSupType", SupportedSAFTCustSupType.Supplier.ToString())
                    )
                );
            }
            return xElements;
        }

        private async Task<XElement> GeneralLedger()
        {
            List<XElement> xElements = new List<XElement>();
            foreach (var item in (await _getData.AccountAsync()))
            {
                xElements.Add(
                    new XElement(d1 + "generalLedger",
                        new XElement(d1 + "accID", item.Id),
                        new XElement(d1 + "accDesc", item.Name)
                    )
                );
            }
            return new XElement(d1 + "generalLedgers", xElements);
        }

        private XElement LedgerAccount()
        {
            return null;
        }

        /// <summary>
        /// Lists the VAT codes of the company's own country, using each tax's Id as both vatCode
        /// and standardVatCode.
        /// </summary>
        private async Task<XElement> VatCodeDetails()
        {
            List<XElement> xElements = new List<XElement>();
            var taxs = await _getData.TaxsAsync();
            // The first-sale date is fetched once and used as dateOfEntry for every VAT code; when
            // it is null the element is written empty.
            var oldestDate = await _getData.TaxXmlFirstSaleHeaderAsync();
            // Taxes of other countries are dropped by comparing CountryId with the company's
            // country.
            foreach (var item in taxs.Where(x => x.CountryId == GlobalInfo.CompanyInfo.CountryId))
            {
                xElements.Add(
                    new XElement(d1 + "vatCodeDetail",
                        new XElement(d1 + "vatCode", item.Id),
                        new XElement(d1 + "dateOfEntry", oldestDate == null ? "" : oldestDate.Date.ToString("yyyy-MM-dd")),
                        new XElement(d1 + "vatDesc", item.Name),
                        new XElement(d1 + "standardVatCode", item.Id)
                    )
                );
            }

            return new XElement(d1 + "vatCodeDetails", xElements);
        }

        /// <summary>
        /// Emits one period per start date returned for the export range, numbered from 1 in the
        /// order the data layer returns them.
        /// </summary>
        private async Task<XElement> Periods()
        {                  
            List<XElement> xElements = new List<XElement>();

            // Start and close dates come from two separate queries over the same range and are
            // paired below by calendar month, not by position.
            var dates = await _getData.TaxXmlPeriodStartDatesAsync(_from, _to);
            var closeDates = await _getData.TaxXmlPeriodCloseDatesAsync(_from, _to);

            int periodCount = 0;
            foreach (var item in dates)
            {
                // A period ends at the first close date in the same year and month as its start.
                // For example, a start of 2024-03-01 08:00 pairs with a close date of 2024-03-31
                // 22:15, while a start with no March close date ends at the current time. Two
                // starts in one month both pair with that month's first close date.
                DateTime? closeDate = closeDates.FirstOrDefault(x => x?.Year == item?.Year && x?.Month == item?.Month) ?? DateTime.Now;
                // Incremented before use, so the first period is number 1.
                periodCount++;

                // periodDesc is the Danish month name of the start, such as 'marts' for March; a
                // null start date gives null values, which LINQ to XML writes as empty elements.
                XElement eventElement = new XElement(d1 + "period",
                    new XElement(d1 + "periodNumber", periodCount),
                    new XElement(d1 + "periodDesc", item?.ToString("MMMM", new CultureInfo("da-DK"))),
                    new XElement(d1 + "startDatePeriod", item?.ToString("yyyy-MM-dd")),
                    new XElement(d1 + "startTimePeriod", item?.ToString("HH:mm:ss.fff")),
                    new XElement(d1 + "endDatePeriod", closeDate?.ToString("yyyy-MM-dd")),
                    new XElement(d1 + "endTimePeriod", closeDate?.ToString("HH:mm:ss.fff")));

                xElements.Add(eventElement);
            }
            return new XElement(d1 + "periods", xElements);
        }


        /// <summary>
        /// Emits one employee per user, splitting the display name into a first name and a surname.
        /// </summary>
        private async Task<XElement> Employees()
        {
            List<XElement> xElements = new List<XElement>();
            var users = await _getData.UsersAsync("");

            // Both names are overwritten by whichever branch runs below, so nothing carries over
            // from the previous user.
            string firstName = "";
            string lastName = "";
            foreach (var item in users)
            {
                // Splits on single spaces: 'Anna Marie Jensen' gives the first name 'Anna' and the
                // surname 'Marie Jensen'.
                var names = item.Name.Trim().Split(' ');
                // A one-word name such as 'Anna' becomes the first name with the surname 'NA', and
                // this branch writes the untrimmed Name; an empty name also lands here, while a
                // null Name throws at the Trim above.
                if(names.Count() == 1)
                {
                    firstName = item.Name;
                    lastName = "NA";
                }
                else
                {
                    firstName = names[0];
                    // The surname is the trimmed name minus its first word, trimmed again, so
                    // extra spaces between the words are dropped: 'Anna  Jensen' gives 'Jensen'.
                    lastName = item.Name.Trim().Substring(names[0].Length).Trim();
                }
                // The entry date and time both come from the user's CreatedDate.
                xElements.Add(
                    new XElement(d1 + "employee",
                        new XElement(d1 + "empID", item.Id),
                        new XElement(d1 + "dateOfEntry", $"{item.CreatedDate.ToString("yyyy-MM-dd")}"),
                        new XElement(d1 + "timeOfEntry", $"{item.CreatedDate.ToString("HH:mm:ss")}"),
                        new XElement(d1 + "firstName", firstName),
                        new XElement(d1 + "surName", lastName)
                    )
                );
            }
            return new XElement(d1 + "employees", xElements);
        }

        /// <summary>
        /// Writes one article per item; artDesc is taken from the Modelnr property and dateOfEntry
        /// from Dato.
        /// </summary>
        private async Task<XElement> Articles()
        {
            List<XElement> xElements = new List<XElement>();
            var items = await _getData.ItemsAsync();
            foreach (var item in items)
            {
                xElements.Add(
                    new XElement(d1 + "article",
                        new XElement(d1 + "artID", item.Id),
                        new XElement(d1 + "dateOfEntry", $"{item.Dato.ToString("yyyy-MM-dd")}"),
                        new XElement(d1 + "artGroupID", item.GroupId),
                        new XElement(d1 + "artDesc", item.Modelnr)
                    )
                );
            }
            return new XElement(d1 + "articles", xElements);
        }

        /// <summary>
        /// Writes one basic entry per event type, carrying its type, ID, predefined ID and English
        /// description.
        /// </summary>
        private async Task<XElement> Basics()
        {
            List<EventTypeModel> types = await _getData.EventTypesAsync();
            List<XElement> xElements = new List<XElement>();
            foreach (var item in types)
            {
                xElements.Add(new XElement(d1 + "basic",
                        new XElement(d1 + "basicType", item.BasicType),
                        new XElement(d1 + "basicID", item.Id),
                        new XElement(d1 + "predefinedBasicID", item.PredefinedBasicID),
                        new XElement(d1 + "basicDesc", item.EnglishDescription)
                    )
                );
            }
            return new XElement(d1 + "basics", xElements);
        }

        /// <summary>
        /// Builds the single location, named 'NA', which reuses the company street address and
        /// holds all cash registers.
        /// </summary>
        private async Task<XElement> Location()
        {
            return new XElement(d1 + "location",
                    new XElement(d1 + "name", "NA"),
                    CompanyStreetAddressElement(),
                    await Cashregisters()
                );
        }

        /// <summary>
        /// Creates one cashregister per computer returned for the export range; inside each one,
        /// its events come first and then its cash transactions.
        /// </summary>
        private async Task<IEnumerable<XElement>> Cashregisters()
        {
            // Only computers returned for the range get a register element; with none, the
            // location holds just its name and address.
            var computers = await _getData.SaftTEventComputerAsync(_from, _to);
            List<XElement> cashRegisters = new List<XElement>();
            foreach (var computer in computers)
            {
                // registerID joins the POS name from GlobalInfo with the computer's ApplicationId,
                // while the nested queries are keyed by computer.Id.
                cashRegisters.Add(
                    new XElement(d1 + "cashregister",
                        new XElement(d1 + "registerID", GlobalInfo.EvmeBexPosName +  computer.ApplicationId),
                        new XElement(d1 + "regDesc", "NA"),
                        await Event(computer.Id),
                        await CashTransaction(computer.Id)
                    )
                );
            }
            // Returned as an enumerable so that Location adds the registers as direct children.
            return cashRegisters;
        }

        /// <summary>
        /// Lists a computer's events in the range, sorted by EventID whatever order the query
        /// returns.
        /// </summary>
        private async Task<List<XElement>> Event(int computerId)
        {
            List<XElement> xElements = new List<XElement>();
            var events = await _getData.EventsAsync(_from, _to, computerId);
            foreach (var item in events.OrderBy(x => x.EventID))
            {
                XElement eventElement = new XElement(d1 + "event",
                    new XElement(d1 + "eventID", item.EventID),
                    new XElement(d1 + "eventType", item.EventTypeID),
                    new XElement(d1 + "transID", item.TransID),
                    new XElement(d1 + "empID", item.EmpID),
                    new XElement(d1 + "eventDate", item.EventDateTime.ToString("yyyy-MM-dd")),
                    new XElement(d1 + "eventTime", item.EventDateTime.ToString("HH:mm:ss.fff"))
                    );
                // eventText is added only when it has non-blank content, so an empty or whitespace
                // text produces no element.
                if (!string.IsNullOrWhiteSpace(item.EventText))
                {
                    eventElement.Add(new XElement(d1 + "eventText", item.EventText.ToString()));
                }
                // Z and X report events get a nested eventReport built from the event's TransID,
                // ComputerID and time; other event types carry none.
                if (item.EventTypeID == (int)SupportedSAFTEventTypes.Z_report || item.EventTypeID == (int)SupportedSAFTEventTypes.X_report)
                {
                    eventElement.Add(await Z_X_EventReport(item.EventTypeID, item.TransID, item.ComputerID, item.EventDateTime));
                }
                xElements.Add(eventElement);
            }
            return xElements;
        }

        /// <summary>
        /// Builds one cashtransaction per header in the range for this computer, each with its
        /// lines and payments.
        /// </summary>
        private async Task<List<XElement>> CashTransaction(int computerId)
        {
            var cashTransHeaders = await _getData.EventCashtransactionAsync(_from, _to, computerId);
            List<XElement> xElements = new List<XElement>();

            foreach (var header in cashTransHeaders)
            {
                // Lines are fetched by TransID for each header in turn, so the number of queries
                // grows with the number of transactions.
                var cashTransLines = await _getData.EventCashTransactionLinesAsync(header.TransID);
                // Children appear in argument order: the header fields, then every ctLine, then
                // the payment entries, then the signature data, the void flag and the training ID.
                xElements.Add(
                new XElement(d1 + "cashtransaction",
                    new XElement(d1 + "nr", header.Nr),
                    new XElement(d1 + "transID", header.TransID),
                    new XElement(d1 + "transType", header.TransTypeId),
                    new XElement(d1 + "transAmntIn", header.TransAmntIn),
                    new XElement(d1 + "transAmntEx", header.TransAmntEx),
                    new XElement(d1 + "amntTp", header.AmntTp),
                    new XElement(d1 + "empID", header.EmpID),
                    new XElement(d1 + "custSupID", header.CustSupID),
                    new XElement(d1 + "transDate", header.TransDateTime.ToString("yyyy-MM-dd")),
                    new XElement(d1 + "transTime", header.TransDateTime.ToString("HH:mm:ss")),
                    CtLine(cashTransLines),
                    Cashtransaction_Payment(header),
                    new XElement(d1 + "signature", header.Signature),
                    new XElement(d1 + "keyVersion", header.KeyVersion),
                    new XElement(d1 + "certificateData", header.CertificateData),
                    new XElement(d1 + "voidTransaction", header.VoidTransaction),
                    new XElement(d1 + "trainingID", header.TrainingID)
                    )
                );
            }
            return xElements;
        }

        /// <summary>
        /// Builds the report for a Z or X event. The TransID serves as reportID and as the key for
        /// the article group, employee, payment, VAT, price inquiry and credit memo queries, while
        /// correction lines are selected by the report's start and close dates.
        /// </summary>
        private async Task<XElement> Z_X_EventReport(int eventTypeID, int transID , int computerId, DateTime xReportEventDate)
        {
            var kasseAfstemningId = transID;
            // Summary counts, amounts and dates come from one report query keyed by TransID,
            // computer, event time and type; the scalar fields below all read from this result.
            EventReportModel eventReport = await _getData.EventReportAsync(transID, computerId, xReportEventDate, eventTypeID);

            // reportType is the display name of the SupportedSAFTEventTypes member for
            // eventTypeID, and registerID here is the license string rather than the
            // cashregister's registerID. The conditional fields, such as reportVoidTransNum, clamp
            // negatives to zero: -2 becomes 0 while 3 stays 3.
            return new XElement(d1 + "eventReport",
                new XElement(d1 + "reportID", transID),
                new XElement(d1 + "reportType", ((SupportedSAFTEventTypes)eventTypeID).GetDisplayName()),
                new XElement(d1 + "companyIdent", GlobalInfo.CompanyInfo.CVR),
                new XElement(d1 + "companyName", GlobalInfo.CompanyInfo.Navn),
                new XElement(d1 + "reportDate", $"{eventReport.ReportCloseDate.ToString("yyyy-MM-dd")}"),
                new XElement(d1 + "reportTime", eventReport.ReportCloseDate.ToString("HH:mm:ss.fff")),
                new XElement(d1 + "registerID", _evmeBexPosLicense),
                new XElement(d1 + "reportTotalCashSales", new XElement(d1 + "totalCashSaleAmnt", eventReport.TotalCashSaleAmnt)),

                await ReportArtGroups(computerId, kasseAfstemningId),
                await ReportEmpArtGroups(computerId, kasseAfstemningId),
                await ReportPayments(computerId, kasseAfstemningId),
                await ReportEmpPayments(computerId, kasseAfstemningId),
                 await ReportCashSalesVat(computerId, kasseAfstemningId),

                new XElement(d1 + "reportOpeningChangeFloat", eventReport.ReportOpeningChangeFloat),
                ReportEmpOpeningChangeFloats(eventReport.EmpID, eventReport.ReportOpeningChangeFloat),

                new XElement(d1 + "reportReceiptNum", eventReport.ReportReceiptNum),
                new XElement(d1 + "reportOpenCashBoxNum", eventReport.ReportOpenCashBoxNum),
                new XElement(d1 + "reportReceiptCopyNum", eventReport.ReportReceiptCopyNum),
                new XElement(d1 + "reportReceiptCopyAmnt", eventReport.ReportReceiptCopyAmnt),
                new XElement(d1 + "reportReceiptProformaNum", eventReport.ReportReceiptProformaNum > 0 ? eventReport.ReportReceiptProformaNum : 0),
                new XElement(d1 + "reportReceiptProformaAmnt", eventReport.ReportReceiptProformaAmnt),
                new XElement(d1 + "reportReturnNum", eventReport.ReportReturnNum),
                new XElement(d1 + "reportReturnAmnt", eventReport.ReportReturnAmnt),
                new XElement(d1 + "reportDiscountNum", eventReport.ReportDiscountNum),
                new XElement(d1 + "reportDiscountAmnt", eventReport.ReportDiscountAmnt),
                new XElement(d1 + "reportVoidTransNum", eventReport.ReportVoidTransNum > 0 ? eventReport.ReportVoidTransNum : 0),
                new XElement(d1 + "reportVoidTransAmnt", eventReport.ReportVoidTransAmnt > 0 ? eventReport.ReportVoidTransAmnt : 0),

                await ReportCorrLines(eventReport.ReportStartDate, eventReport.ReportCloseDate, computerId),
                await ReportPriceInquiries(computerId, kasseAfstemningId),
                ReportOtherCorrs(),

                new XElement(d1 + "reportReceiptDeliveryNum", eventReport.ReportReceiptDeliveryNum),
                new XElement(d1 + "reportReceiptDeliveryAmnt", eventReport.ReportReceiptDeliveryAmnt),

                new XElement(d1 + "reportTrainingNum", eventReport.ReportTrainingNum > 0 ? eventReport.ReportTrainingNum : 0),
                new XElement(d1 + "reportTrainingAmnt", eventReport.ReportTrainingAmnt > 0 ? eventReport.ReportTrainingAmnt : 0),

                await ReportCreditMemos(computerId, kasseAfstemningId),

                new XElement(d1 + "reportGrandTotalSales", eventReport.ReportGrandTotalSales),
                new XElement(d1 + "reportGrandTotalReturn", eventReport.ReportGrandTotalReturn),
                new XElement(d1 + "reportGrandTotalSalesNet", eventReport.ReportGrandTotalSalesNet)
                );
        }

        /// <summary>
        /// Per-article-group totals for the report; with no rows, reportArtGroups is written as an
        /// empty element.
        /// </summary>
        private async Task<XElement> ReportArtGroups(int computerId, int kasseAfstemningId)
        {
            List<XElement> artGroups = new List<XElement>();
            foreach (var artGroup in await _getData.ReportArtGroupsAsync(computerId, kasseAfstemningId))
            {
                artGroups.Add(new XElement(d1 + "reportArtGroup",
                        new XElement(d1 + "artGroupID", artGroup.ArtGroupID),
                        new XElement(d1 + "artGroupNum", artGroup.ArtGroupNum),
                        new XElement(d1 + "artGroupAmnt", artGroup.ArtGroupAmnt)
                    )
                );
            }
            return new XElement(d1 + "reportArtGroups", artGroups);
        }

        /// <summary>
        /// Like ReportArtGroups but split by employee; with no rows, the wrapper is written empty.
        /// </summary>
        private async Task<XElement> ReportEmpArtGroups(int computerId, int kasseAfstemningId)
        {
            List<XElement> empArtGroups = new List<XElement>();
            foreach (var empArtGroup in await _getData.ReportEmpArtGroupsAsync(computerId, kasseAfstemningId))
            {
                empArtGroups.Add(new XElement(d1 + "reportEmpArtGroup",
                        new XElement(d1 + "empID", empArtGroup.EmpID),
                        new XElement(d1 + "artGroupID", empArtGroup.ArtGroupID),
                        new XElement(d1 + "artGroupNum", empArtGroup.ArtGroupNum),
                        new XElement(d1 + "artGroupAmnt", empArtGroup.ArtGroupAmnt)
                    )
                );
            }

            return new XElement(d1 + "reportEmpArtGroups", empArtGroups);
        }

        /// <summary>
        /// One entry per payment type with its count and amount; with no rows, the wrapper is
        /// written empty.
        /// </summary>
        private async Task<XElement> ReportPayments(int computerId, int kasseAfstemningId)
        {
            List<XElement> payments = new List<XElement>();
            foreach (var payment in await _getData.ReportPaymentsAsync(computerId, kasseAfstemningId))
            {
                payments.Add(new XElement(d1 + "reportPayment",
                        new XElement(d1 + "paymentType", payment.PaymentType),
                        new XElement(d1 + "paymentNum", payment.PaymentNum),
                        new XElement(d1 + "paymentAmnt", payment.PaymentAmnt)
                    )
                );
            }
            return new XElement(d1 + "reportPayments", payments);
        }

        /// <summary>
        /// Per-employee payment totals; unlike the group lists, an empty result still yields one
        /// entry.
        /// </summary>
        private async Task<XElement> ReportEmpPayments(int computerId, int kasseAfstemningId)
        {
            var empPayments = await _getData.ReportEmpPaymentsAsync(computerId, kasseAfstemningId);
            List<XElement> reportEmpPayments = new List<XElement>();
            if (empPayments.Any())
            {                
                foreach (var empPayment in empPayments)
                {
                    reportEmpPayments.Add(new XElement(d1 + "reportEmpPayment",
                            new XElement(d1 + "empID", empPayment.EmpID),
                            new XElement(d1 + "paymentType", empPayment.PaymentType),
                            new XElement(d1 + "paymentNum", empPayment.PaymentNum),
                            new XElement(d1 + "paymentAmnt", empPayment.PaymentAmnt)
                        )
                    );
                }
            }
            else
            {
                // The placeholder has an empty empID, the type 'NONE', the count '0' and the
                // amount '0.00'.
                reportEmpPayments.Add(new XElement(d1 + "reportEmpPayment",
                        new XElement(d1 + "empID", ""),
                        new XElement(d1 + "paymentType", "NONE"),
                        new XElement(d1 + "paymentNum", "0"),
                        new XElement(d1 + "paymentAmnt", "0.00")
                    )
                );
            }
           
            return new XElement(d1 + "reportEmpPayments", reportEmpPayments);
        }

        private XElement ReportTip()
        {
            return new XElement(d1 + "reportTip",
                new XElement(d1 + "tipNum", ""),
                new XElement(d1 + "tipAmnt", ""),
                new XElement(d1 + "accID", ""),
                new XElement(d1 + "accDesc", "")
                );
        }

        /// <summary>
        /// One entry per VAT rate with the sale and VAT amounts; with no rows, the wrapper is
        /// written empty.
        /// </summary>
        private async Task<XElement> ReportCashSalesVat(int computerId, int kasseAfstemningId)
        {
            List<XElement> cashSaleVats = new List<XElement>();
            foreach (var cashsalevat in await _getData.ReportCashSaleVatAsync(computerId, kasseAfstemningId))
            {
                cashSaleVats.Add(new XElement(d1 + "reportCashSaleVat",
                        new XElement(d1 + "vatPerc", cashsalevat.VatPerc),
                        new XElement(d1 + "cashSaleAmnt", cashsalevat.CashSaleAmnt),
                        new XElement(d1 + "vatAmnt", cashsalevat.VatAmnt)
                    )
                );
            }
            return new XElement(d1 + "reportCashSalesVat", cashSaleVats);
        }

        /// <summary>
        /// Writes a single opening float entry for the report's employee, using the same amount as
        /// reportOpeningChangeFloat.
        /// </summary>
        private XElement ReportEmpOpeningChangeFloats(int empID, decimal openingChangeFloatAmnt)
        {
            return new XElement(
                new XElement(d1 + "reportEmpOpeningChangeFloats",
                        new XElement(d1 + "reportEmpOpeningChangeFloat",
                        new XElement(d1 + "empID", empID),
                        new XElement(d1 + "openingChangeFloatAmnt", openingChangeFloatAmnt)
                    )
                )
            );
        }

        /// <summary>
        /// Correction lines are selected by date range and computer rather than by report ID; the
        /// range is the report's start and close dates.
        /// </summary>
        private async Task<XElement> ReportCorrLines(DateTime from, DateTime to, int computerId)
        {
            var correnctionlines = await _getData.EventReportCorrLineAsync(from, to, computerId);
            List<XElement> xElements = new List<XElement>();
            // With no lines, one 'NONE' entry with zero count and a '0.00' amount is written
            // instead.
            if (correnctionlines.Count == 0)
            {
                xElements.Add(new XElement(d1 + "reportCorrLine",
                        new XElement(d1 + "corrLineType", "NONE"),
                        new XElement(d1 + "corrLineNum", "0"),
                        new XElement(d1 + "corrLineAmnt", "0.00")
                       )
                );
            }
            else
            {
                foreach (var line in correnctionlines)
                {
                    xElements.Add(new XElement(d1 + "reportCorrLine",
                            new XElement(d1 + "corrLineType", line.CorrLineType),
                            new XElement(d1 + "corrLineNum", line.Count),
                            new XElement(d1 + "corrLineAmnt", line.CorrLineAmnt)
                            )
                        );
                }
            }           

            return new XElement(d1 + "reportCorrLines", xElements);
        }

        /// <summary>
        /// Price inquiries for the report; an empty result yields a single 'NONE' entry with zero
        /// count and a '0.00' amount.
        /// </summary>
        private async Task<XElement> ReportPriceInquiries(int computerId, int kasseAfstemningId)
        {
            var priceInquiries = await _getData.ReportPriceInquiriesAsync(computerId, kasseAfstemningId);
            List<XElement> items = new List<XElement>();

            if (!priceInquiries.Any())
            {                
                items.Add(new XElement(d1 + "reportPriceInquiry",
                        new XElement(d1 + "priceInquiryGroup", "NONE"),
                        new XElement(d1 + "priceInquiryNum", "0"),
                        new XElement(d1 + "priceInquiryAmnt", "0.00")
                    )
                );
            }
            else
            {
                foreach (var priceInquiry in priceInquiries)
                {
                    items.Add(new XElement(d1 + "reportPriceInquiry",
                            new XElement(d1 + "priceInquiryGroup", priceInquiry.PriceInquiryGroup),
                            new XElement(d1 + "priceInquiryNum", priceInquiry.PriceInquiryNum),
                            new XElement(d1 + "priceInquiryAmnt", priceInquiry.PriceInquiryAmnt)
                        )
                    );
                }
            }            

            return new XElement(d1 + "reportPriceInquiries", items);
        }

        /// <summary>
        /// Always writes a single 'NONE' entry with zero count and amount; no data is read.
        /// </summary>
        private XElement ReportOtherCorrs()
        {
            return new XElement(d1 + "reportOtherCorrs",
                        new XElement(d1 + "reportOtherCorr",
                        new XElement(d1 + "otherCorrType", "NONE"),
                        new XElement(d1 + "otherCorrNum", "0"),
                        new XElement(d1 + "otherCorrAmnt", "0.00")
                        )
                    );
        }

        private XElement ReportCreditSales()
        {
            return new XElement(d1 + "reportCreditSales",
                new XElement(d1 + "creditSalesNum", "1"),
                new XElement(d1 + "creditSalesAmnt", "1"),
                new XElement(d1 + "accID", "1"),
                new XElement(d1 + "accDesc", "1x")
                );
        }

        /// <summary>
        /// Writes the credit memo count and amount from the single result object the query returns.
        /// </summary>
        private async Task<XElement> ReportCreditMemos(int computerId, int kasseAfstemningId)
        {
            var report = await _getData.ReportCreditMemosAsync(computerId, kasseAfstemningId);
            return new XElement(d1 + "reportCreditMemos",
                new XElement(d1 + "creditMemosNum", report.CreditMemosNum),
                new XElement(d1 + "creditMemosAmnt", report.CreditMemosAmnt)
                );
        }

        private XElement ReportPayIns()
        {
            return new XElement(d1 + "reportPayIns",
                    new XElement(d1 + "reportPayIn",
                        new XElement(d1 + "payInType", ""),
                        new XElement(d1 + "payInNum", ""),
                        new XElement(d1 + "payInAmnt", ""),
                        new XElement(d1 + "accID", ""),
                        new XElement(d1 + "accDesc", "")
                    )
                );
        }

        private XElement ReportPayOuts()
        {
            return new XElement(d1 + "reportPayOuts",
                new XElement(d1 + "reportPayOut",
                        new XElement(d1 + "payOutType", ""),
                        new XElement(d1 + "payOutNum", ""),
                        new XElement(d1 + "payOutAmnt", ""),
                        new XElement(d1 + "accID", ""),
                        new XElement(d1 + "accDesc", "")
                    )
                );
        }

        /// <summary>
        /// Maps each transaction line to a ctLine in the given order; an empty list adds no lines.
        /// </summary>
        private List<XElement> CtLine(List<EventCashtransactionLineModel> lines)
        {
            List<XElement> elements = new List<XElement>();
            foreach (var item in lines)
            {
                elements.Add(
                   new XElement(d1 + "ctLine",
                        new XElement(d1 + "nr", item.Nr),
                        new XElement(d1 + "lineID", item.LineID),
                        new XElement(d1 + "lineType", item.LineType),
                        new XElement(d1 + "artGroupID", item.ArtGroupID),
                        new XElement(d1 + "artID", item.ArtID),
                        new XElement(d1 + "qnt", item.Qnt),
                        new XElement(d1 + "lineAmntIn", item.LineAmntIn),
                        new XElement(d1 + "lineAmntEx", item.LineAmntEx),
                        new XElement(d1 + "amntTp", item.AmntTp)
                        )
                    );
            }

            return elements;
        }

        private XElement Vat()
        {
            return new XElement(d1 + "vat",
                        new XElement(d1 + "vatCode", "1"),
                        new XElement(d1 + "vatPerc", "1"),
                        new XElement(d1 + "vatAmnt", "1"),
                        new XElement(d1 + "vatAmntTp", "1"),
                        new XElement(d1 + "vatBasAmnt", "1"),
                        new XElement(d1 + "accID", "1")
                    );
        }

        private XElement Savings()
        {
            return new XElement(d1 + "savings",
                        new XElement(d1 + "savingsType", "1"),
                        new XElement(d1 + "savingsUnits", "1"),
                        new XElement(d1 + "empID", "1"),
                        new XElement(d1 + "accID", "1")
                    );
        }

        private XElement Discount()
        {
            return new XElement(d1 + "discount",
                        new XElement(d1 + "dscTp", "1"),
                        new XElement(d1 + "dscAmnt", "1"),
                        new XElement(d1 + "empID", "1"),
                        new XElement(d1 + "accID", "1")
                    );
        }

        private XElement Raise()
        {
            return new XElement(d1 + "raise",
                        new XElement(d1 + "raiseType", "1"),
                        new XElement(d1 + "raiseAmnt", "1"),
                        new XElement(d1 + "empID", "1"),
                        new XElement(d1 + "accID", "1")
                    );
        }

        private XElement Cashtransaction_Vat()
        {
            return new XElement("vat",
                        new XElement(d1 + "vatCode", "1"),
                        new XElement(d1 + "vatPerc", "1"),
                        new XElement(d1 + "vatAmnt", "1"),
                        new XElement(d1 + "vatAmntTp", "1"),
                        new XElement(d1 + "vatBasAmnt", "1"),
                        new XElement(d1 + "accID", "1")
                    );
        }

        private XElement Cashtransaction_Savings()
        {
            return new XElement(d1 + "savings",
                        new XElement(d1 + "savingsType", "1"),
                        new XElement(d1 + "savingsUnits", "1"),
                        new XElement(d1 + "empID", "1"),
                        new XElement(d1 + "accID", "1")
                    );
        }

        private XElement Cashtransaction_Discount()
        {
            return new XElement(d1 + "discount",
                        new XElement(d1 + "dscTp", "1"),
                        new XElement(d1 + "dscAmnt", "1"),
                        new XElement(d1 + "empID", "1"),
                        new XElement(d1 + "accID", "1")
                    );
        }

        private XElement Cashtransaction_Raise()
        {
            return new XElement(d1 + "raise",
                        new XElement(d1 + "raiseType", "1"),
                        new XElement(d1 + "raiseAmnt", "1"),
                        new XElement(d1 + "empID", "1"),
                        new XElement(d1 + "accID", "1")
                    );
        }

        private XElement Cashtransaction_Rounding()
        {
            return new XElement(d1 + "rounding",
                        new XElement(d1 + "roundingAmnt", "1"),
                        new XElement(d1 + "accID", "1")
                    );
        }

        /// <summary>
        /// Builds the payment entries of one transaction. The cash and digital amounts each add an
        /// entry when non-zero, negative amounts included, so a sale paid 100 in cash and 250
        /// digitally gets two entries. Only when both are zero is a single zero entry with
        /// OtherPaymentTypeId written.
        /// </summary>
        private List<XElement> Cashtransaction_Payment(EventCashtransactionModel item)
        {
            List<XElement> payments = new List<XElement>();
            if (item.Cash != 0)
            {
                payments.Add(new XElement(d1 + "payment",
                        new XElement(d1 + "paymentType", item.CashPaymentTypeId),
                        new XElement(d1 + "paidAmnt", item.Cash),
                        new XElement(d1 + "empID", item.EmpID)
                    )
                );
            }
            if (item.DigitalPayment != 0)
            {
                // For digital payment types 51 and 52 with no reference, one is generated; other
                // types keep a blank reference.
                if (string.IsNullOrWhiteSpace(item.PaymentRefID) && (item.DegitalPaymentTypeId == 51 || item.DegitalPaymentTypeId == 52))
                {
                    // The generated value is stored back on the passed model, so it stays on that
                    // object after this call.
                    item.PaymentRefID = GeneratePaymentRefID(item);                    
                }
                // Passing an empty string instead of an element leaves paymentRefID out when the
                // reference is blank.
                payments.Add(new XElement(d1 + "payment",
                        new XElement(d1 + "paymentType", item.DegitalPaymentTypeId),
                        new XElement(d1 + "paidAmnt", item.DigitalPayment),
                        new XElement(d1 + "empID", item.EmpID),
                        !string.IsNullOrWhiteSpace( item.PaymentRefID) ? new XElement(d1 + "paymentRefID", item.PaymentRefID) : (object)""
                    )
                );
            }
            if (item.Cash == 0 && item.DigitalPayment == 0)
            {
                payments.Add(new XElement(d1 + "payment",
                        new XElement(d1 + "paymentType", item.OtherPaymentTypeId),
                        new XElement(d1 + "paidAmnt", "0.00"),
                        new XElement(d1 + "empID", item.EmpID)
                    )
                );
            }
            return payments;
        }

        /// <summary>
        /// Joins the license string and the transaction's date and time with a hyphen.
        /// </summary>
        private string GeneratePaymentRefID(EventCashtransactionModel item)
        {
            return $"{_evmeBexPosLicense}-{item.TransDateTime.ToString("dd-MM-yyyyy HH:mm:ss")}";
        }

        /// <summary>
        /// Fetches the postal address from the data layer and replaces an empty building or
        /// additional details with '0'; the country code is looked up by CountryId, and the lookup
        /// throws when no country matches.
        /// </summary>
        private async Task<XElement> CompanyPostalAddressElement()
        {
            var postalAddress = await _getData.CompanyInformationPostalAsync();
            AddressModel model = new AddressModel()
            {
                Number = postalAddress.Number,
                AdditionalAddressDetails = string.IsNullOrEmpty(postalAddress.AdditionalAddressDetails) ? "0" : postalAddress.AdditionalAddressDetails,
                City = postalAddress.City,
                Region = postalAddress.Region,
                Building = string.IsNullOrEmpty(postalAddress.Building) ? "0" : postalAddress.Building,
                Country = GlobalInfo.Countries.FirstOrDefault(x => x.Id == postalAddress.CountryId).CountryCode,
                PostalCode = postalAddress.PostalCode,
                Streetname = postalAddress.Streetname
            };
            return PostalAddress(model);
        }

        /// <summary>
        /// Builds the street address from GlobalInfo.CompanyInfo with the same '0' substitution for
        /// an empty building or additional details; Postnr and Adresse supply the postal code and
        /// street name.
        /// </summary>
        private XElement CompanyStreetAddressElement()
        {
            AddressModel model = new AddressModel()
            {
                Number = GlobalInfo.CompanyInfo.Number,
                AdditionalAddressDetails = string.IsNullOrEmpty(GlobalInfo.CompanyInfo.AdditionalAddressDetails) ? "0" : GlobalInfo.CompanyInfo.AdditionalAddressDetails,
                City = GlobalInfo.CompanyInfo.City,
                Region = GlobalInfo.CompanyInfo.Region,
                Building = string.IsNullOrEmpty(GlobalInfo.CompanyInfo.Building) ? "0" : GlobalInfo.CompanyInfo.Building,
                Country = GlobalInfo.Countries.FirstOrDefault(x => x.Id == GlobalInfo.CompanyInfo.CountryId).CountryCode,
                PostalCode = GlobalInfo.CompanyInfo.Postnr,
                Streetname = GlobalInfo.CompanyInfo.Adresse
            };

            return StreetAddress(model);
        }

        /// <summary>
        /// Writes the address fields in a fixed order; Region is not written.
        /// </summary>
        private XElement StreetAddress(AddressModel addressModel)
        {
            return new XElement(d1 + "streetAddress",
                new XElement(d1 + "streetname", addressModel.Streetname),
                new XElement(d1 + "number", addressModel.Number),
                new XElement(d1 + "building", addressModel.Building),
                new XElement(d1 + "additionalAddressDetails", addressModel.AdditionalAddressDetails),
                new XElement(d1 + "city", addressModel.City),
                new XElement(d1 + "postalCode", addressModel.PostalCode),
                new XElement(d1 + "country", addressModel.Country)
                );
        }

        /// <summary>
        /// Same fields and order as StreetAddress, differing only in the element name.
        /// </summary>
        private XElement PostalAddress(AddressModel addressModel)
        {
            return new XElement(d1 + "postalAddress",
                new XElement(d1 + "streetname", addressModel.Streetname),
                new XElement(d1 + "number", addressModel.Number),
                new XElement(d1 + "building", addressModel.Building),
                new XElement(d1 + "additionalAddressDetails", addressModel.AdditionalAddressDetails),
                new XElement(d1 + "city", addressModel.City),
                new XElement(d1 + "postalCode", addressModel.PostalCode),
                new XElement(d1 + "country", addressModel.Country)
                );
        } 
        #endregion
    }
}
