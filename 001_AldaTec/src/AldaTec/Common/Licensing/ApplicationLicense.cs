using System;
using System.Text;

namespace AldaTec.Licensing
{
    /// <summary>
    /// An application license.
    /// </summary>
    public class ApplicationLicense : License
    {
        /// <summary>
        /// Initializes an unsigned license object.
        /// </summary>
        protected ApplicationLicense()
        {
        }

        #region Accessor Methods

        /// <summary>
        /// A license ID, which can be used to uniquely identify this license and all its copies.
        /// </summary>
        public Guid Id
        {
            // Guid.Empty doubles as the not-loaded marker. An Empty stored value is therefore
            // looked up again on every read, and a license without an Id answers Guid.Empty.
            get
            {
                if (id == Guid.Empty)
                {
                    id = (Guid)(GetParameter("Id") ?? Guid.Empty);
                }

                return id;
            }
            set
            {
                // The setter writes the parameter store before the cache field. If SetParameter
                // throws, the cached value stays as it was.
                SetParameter("Id", value);
                id = value;
            }
        }

        Guid id = Guid.Empty;

        /// <summary>
        /// Optional comment on this license.
        /// </summary>
        public string Comment
        {
            get
            {
                // Null marks a string property as not loaded, here and in Customer, Contact,
                // Issuer and Edition. A missing parameter stays null and is looked up again on
                // each read.
                if (comment == null)
                {
                    comment = (string)GetParameter("Comment");
                }

                return comment;
            }
            set
            {
                SetParameter("Comment", value);
                comment = value;
            }
        }
        string comment;

        /// <summary>
        /// Name (or handle) of the customer.
        /// </summary>
        public string Customer
        {
            get
            {
                if (customer == null)
                {
                    customer = (string)GetParameter("Customer");
                }

                return customer;
            }
            set
            {
                SetParameter("Customer", value);
                customer = value;
            }
        }
        string customer;

        /// <summary>
        /// Contact details for the customer.
        /// </summary>
        public string Contact
        {
            get
            {
                if (contact == null)
                {
                    contact = (string)GetParameter("Contact");
                }

                return contact;
            }
            set
            {
                SetParameter("Contact", value);
                contact = value;
            }
        }
        string contact;

        /// <summary>
        /// Who issued this license?
        /// </summary>
        public string Issuer
        {
            get
            {
                if (issuer == null)
                {
                    issuer = (string)GetParameter("Issuer");
                }

                return issuer;
            }
            set
            {
                SetParameter("Issuer", value);
                issuer = value;
            }
        }
        string issuer;

        /// <summary>
        /// The date when this license was issued.
        /// </summary>
        public DateTime Issued
        {
            get
            {
                // DateTime.MinValue marks not loaded. With no stored issue date the property
                // returns MinValue and repeats the lookup next time.
                if (issued == DateTime.MinValue)
                {
                    object value = GetParameter("Issue Date");
                    if (value != null)
                    {
                        issued = (DateTime)value;
                    }
                }
                return issued;
            }
            set
            {
                SetParameter("Issue Date", value);
                issued = value;
            }
        }
        DateTime issued = DateTime.MinValue;

        /// <summary>
        /// Name or handle of the product edition.
        /// </summary>
        public string Edition
        {
            get
            {
                if (edition == null)
                {
                    edition = (string)GetParameter("Edition");
                }

                return edition;
            }
            set
            {
                SetParameter("Edition", value);
                edition = value;
            }
        }
        string edition;

        /// <summary>
        /// The names or handles of products this license is valid for.
        /// </summary>
        public string[] Products
        {
            get
            {
                // After a lookup this getter never returns null, because a missing list becomes an
                // empty array and that array is cached.
                if (products == null)
                {
                    products = (string[])GetParameter("Products");

                    // default to empty list
                    if (products == null)
                    {
                        products = new string[0];
                    }
                }

                return products;
            }
            set
            {
                SetParameter("Products", value);
                products = value;
            }
        }
        string[] products;

        /// <summary>
        /// The date when the license expires. Once the license expires, it cannot be used anymore.
        /// </summary>
        public DateTime Expiration
        {
            get
            {
                // The nullable cache lets MaxValue stand for "never expires" without being
                // mistaken for "not loaded". With no stored date, IsExpired is always false.
                if (expiration == null)
                {
                    // null expiration means no expiration
                    object value = GetParameter("Expiration Date");
                    if (value != null)
                    {
                        expiration = (DateTime)value;
                    }
                    else
                    {
                        expiration = DateTime.MaxValue;
                    }
                }

                return expiration.Value;
            }
            set
            {
                SetParameter("Expiration Date", value);
                expiration = value;
            }
        }
        DateTime? expiration;

        /// <summary>
        /// The date when the license's software upgrade coverage expires. After this date,
        /// the software's that this license is valid for can no longer be upgraded.
        /// </summary>
        public DateTime SUExpiration
        {
            get
            {
                // With no stored date this is MaxValue, so releaseDate > SUExpiration can never
                // hold.
                if (upgradeExpiration == null)
                {
                    // null expiration means no expiration
                    object value = GetParameter("SU Expiration Date");
                    if (value != null)
                    {
                        upgradeExpiration = (DateTime)value;
                    }
                    else
                    {
                        upgradeExpiration = DateTime.MaxValue;
                    }
                }

                return upgradeExpiration.Value;
            }
            set
            {
                SetParameter("SU Expiration Date", value);
                upgradeExpiration = value;
            }
        }
        DateTime? upgradeExpiration;

        /// <summary>
        /// The number of clients that this license is valid for.
        /// </summary>
        public int Clients
        {
            get
            {
                // A missing client count defaults to one and is cached like a stored value.
                if (clients == null)
                {
                    // null value means one seat
                    object value = GetParameter("Clients");
                    if (value != null)
                    {
                        clients = (int)value;
                    }
                    else
                    {
                        clients = 1;
                    }
                }

                return clients.Value;
            }
            set
            {
                SetParameter("Clients", value);
                clients = value;
            }
        }
        int? clients;

        /// <summary>
        /// The number of servers that this license is valid for.
        /// </summary>
        public int Servers
        {
            get
            {
                // A missing server count defaults to one, the same as Clients.
                if (servers == null)
                {
                    // null value means one seat
                    object value = GetParameter("Servers");
                    if (value != null)
                    {
                        servers = (int)value;
                    }
                    else
                    {
                        servers = 1;
                    }
                }

                return servers.Value;
            }
            set
            {
                SetParameter("Servers", value);
                servers = value;
            }
        }
        int? servers;

        /// <summary>
        /// Specifies whether this license is an evaluation license.
        /// </summary>
        public bool Evaluation
        {
            get
            {
                // The default of true is returned without being cached. Until a value is stored or
                // set, every read repeats the lookup.
                if (evaluation == null)
                {
                    object value = GetParameter("Evaluation");
                    if (value != null)
                    {
                        evaluation = (bool)value;
                    }
                    else
                    {
                        // the system default is "yes, this is an evaluation license"
                        return true;
                    }
                }

                return evaluation.Value;
            }
            set
            {
                SetParameter("Evaluation", value);
                evaluation = value;
            }
        }
        bool? evaluation;

        #endregion

        /// <summary>
        /// Indicates whether this license is valid, expiration-wise,
        /// no matter what product and release date.
        /// </summary>
        public bool IsExpired
        {
            get
            {
                // The comparison is strict, so at exactly the expiration instant the license still
                // counts as not expired.
                return DateTime.Now > Expiration;
            }
        }

        /// <summary>
        /// Indicates whether this license's software upgrade coverage is valid yet,
        /// no matter what product or release date.
        /// </summary>
        public bool IsUpgradeExpired
        {
            get
            {
                return DateTime.Now > SUExpiration;
            }
        }

        /// <summary>
        /// Tests whether this license instance is valid for a given product.
        /// </summary>
        /// <param name="product">The product name or handle to test.</param>
        /// <returns>Whether the license is valid for the specified product.</returns>
        public bool IsProductSupported(string product)
        {
            // Products is never null after a lookup, so an empty list supports no product.
            // Matching is ordinal and ignores case, e.g. "Cache" matches "CACHE".
            if (Products != null)
            {
                foreach (string p in Products)
                {
                    if (p.Equals(product, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets license status not product-specific; e.g. we won't complain if the licensed
        /// products don't support the version or if the software upgrade coverage has expired.
        /// </summary>
        /// <returns>The license status.</returns>
        public LicenseStatus GetStatus()
        {
            // A null product skips the product check, and MinValue can never exceed SUExpiration.
            // Only validity, expiry and upgrade-coverage flags can appear.
            return GetStatus(null, DateTime.MinValue);
        }

        /// <summary>
        /// Gets license status for a product.
        /// </summary>
        /// <param name="productName">Name of the queried product.</param>
        /// <param name="releaseDate">Release date of the queried product.</param>
        /// <returns>License status.</returns>
        public virtual LicenseStatus GetStatus(string productName, DateTime releaseDate)
        {
            // check license validity
            LicenseStatus result = LicenseStatus.Undefined;

            // Flags accumulate and every check runs even after an error, so one result reports all
            // problems at once.
            if (!IsValid)
            {
                result |= LicenseStatus.InvalidLicenseError;
            }

            // check expiration
            if (IsExpired)
            {
                result |= LicenseStatus.LicenseExpiredError;
            }
            else
            {
                // expired soon (within 30 days)?
                DateTime expirationWarningDate = DateTime.Now + TimeSpan.FromDays(30);
                // Example: a license expiring in 20 days gives now+30 days > expiration and gets
                // the warning. One expiring in 40 days does not.
                if (expirationWarningDate > Expiration)
                {
                    result |= LicenseStatus.LicenseExpirationImminentWarning;
                }
            }

            // check version
            if (!String.IsNullOrEmpty(productName) && !IsProductSupported(productName))
            {
                result |= LicenseStatus.ProductNotSupportedError;
            }
            else if (releaseDate > SUExpiration)
            {
                // A product that is supported, or not named, still fails when it was released
                // after upgrade coverage ended. Both cases share one flag, and the else adds it at
                // most once.
                result |= LicenseStatus.ProductNotSupportedError;
            }

            // check SUC expiration
            if (IsUpgradeExpired)
            {
                // Upgrade expiry is only a warning. Releases dated before the coverage end are
                // still accepted after it.
                result |= LicenseStatus.UpgradeExpiredWarning;
            }
            else
            {
                // expired soon (within 30 days)?
                DateTime expirationWarningDate = DateTime.Now.AddDays(30);
                if (expirationWarningDate > SUExpiration)
                {
                    result |= LicenseStatus.UpgradeExpirationImminentWarning;
                }
            }

            // did we find any errors?
            if ((result & LicenseStatus.AllErrorsMask) == 0)
            {
                // no, then we add the "ok" flag
                result |= LicenseStatus.Ok;
            }

            // Ok is added only when no AllErrorsMask bit is set, so warnings can be returned
            // alongside Ok.
            return result;
        }

        /// <summary>
        /// Performs license validation.
        /// </summary>
        /// <param name="licenseText">The encoded license that the user has entered.</param>
        /// <exception cref="LicenseException">Thrown if the license failed validation.</exception>
        public static void Validate(string licenseText)
        {
            ApplicationLicense license = new ApplicationLicense();
            // After import only expiry is checked here. IsValid, products and upgrade coverage are
            // not consulted.
            license.Import(LicenseKey.DefaultPublicKey, licenseText);

            if (license.IsExpired)
            {
                throw new LicenseException(global::Caching.ResourceStrings.GetString("License.Validate.LicenseExpiredError"));
            }
        }

        /// <summary>
        /// Tries to validate a license.
        /// </summary>
        /// <param name="licenseText">The encoded license that the user has entered.</param>
        /// <returns>Whether the license validated.</returns>
        public static bool TryValidate(string licenseText)
        {
            try
            {
                // Only LicenseException is turned into false. Any other exception from import
                // reaches the caller.
                Validate(licenseText);
                return true;
            }
            catch (LicenseException)
            {
                return false;
            }
        }
    }
}
