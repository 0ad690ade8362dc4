/*
 * Sends registration actions to a server as asynchronous form-encoded POST requests and turns the
 * XML replies into RegistrationArgs, which it hands to subscribers through OnResponseComplete.
 * Each public request method builds a form string and calls BeginRequest. BeginRequest registers
 * the request in mRequests. GetRequestStream writes the body and GetResponse reads the reply,
 * while TimeoutCallback watches each asynchronous step. GetResponse picks a parser from the action
 * string stored with the request. The parsers walk Registration/ProductCategory, then product type
 * nodes, then RegisteredProduct nodes, and product images are cached in a shared directory with a
 * static WebClient. mRequests and the event are touched from callback and wait threads rather than
 * from the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml;

using TaldaVo.Common;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.Products;

namespace TaldaVo.ConnectLink.Common.Registration {

    /// <summary>
    /// Class to make registration queries to registration server
    /// </summary>
    public class RegistrationConnection {

        #region properties

        /// <summary>
        /// Every request is a POST with a form-encoded body, sent to the single address in
        /// mConnectionString.
        /// </summary>
        private const String mRequestMethod = "POST";
        private const String CONTENTTYPE = "application/x-www-form-urlencoded";

        #region registration messages
        /// <summary>
        /// Each action value is sent as the "action" form field and also stored as
        /// RegistrationRequest.type, so GetResponse can choose the parser for the reply.
        /// </summary>
        private const String REGSERIAL = "reg_serial";
        private const String UNREGSERIAL = "unreg_serial";
        private const String REGUSER = "reg_user";
        private const String REGGROUP = "reg_beta";
        private const String REGNICKNAME = "change_nickname";
        private const String UPDATESERIAL = "update_serial";
        private const String REGFULL = "get_full_products_for_user";
        private const String GETPRODUCTSANONYMOUSLY = "get_products";
        private const String UPDATEUSERINFO = "edit_user_info";
        /// <summary>
        /// Compared with the value of the first attribute of the ReturnCode element in a reply.
        /// </summary>
        private const String RETURNSUCCESS = "SUCCESS";
        #endregion

        #region product groups
        /// <summary>
        /// ParseProductGroups compares lowercased group attribute values with these names, and only
        /// BETAGROUP changes anything when parsing.
        /// </summary>
        public const String BETAGROUP = "betatester";
        public const String DEFAULTGROUP = "default";
        public const String DEVGROUP = "developer";
        public const String TESTERGROUP = "devtester";
        public const String LANGUAGEGROUP = "language_reviewer";
        #endregion

        /// <summary>
        /// Milliseconds. Used as WebRequest.Timeout and also as the wait for each asynchronous
        /// step, so one request can wait up to 15000 ms for the request stream and another 15000 ms
        /// for the response.
        /// </summary>
        private const int TIMEOUT = 15000;
        /// <summary>
        /// Static, so every instance and the static CacheImage write images into one directory.
        /// </summary>
        private static String mExternalCacheLocation = Utilities.RegistrationCachePath;

        /// <summary>
        /// Request strings come from UrlEncode output, which is ASCII. Replies are decoded with the
        /// same encoding, so any non-ASCII byte in a reply is read as '?'.
        /// </summary>
        private Encoding mEncoding = Encoding.ASCII;
        /// <summary>
        /// Replaced by the constructor argument.
        /// </summary>
        private String mConnectionString = Utilities.RegistrationAddress;
        /// <summary>
        /// Requests in flight. CreateWebRequest adds them; completion, failure, timeout and
        /// CancelRequests remove them. IsWaiting reads the count, and callback threads change the
        /// list.
        /// </summary>
        private List<WebRequest> mRequests;
        /// <summary>
        /// Static and shared by all instances; each constructor call replaces it for every
        /// instance.
        /// </summary>
        private static WebClient mDownloadClient;

        /// <summary>
        /// Indicates whether we are waiting on a response
        /// </summary>
        public Boolean IsWaiting {
            get {
                // True while at least one created request has not yet been removed by a callback,
                // a timeout or CancelRequests.
                return (mRequests != null && mRequests.Count > 0);
            }
        }
        #endregion

        /// <summary>
        /// Handler for response events
        /// </summary>
        /// <param name="obj">object struck</param>
        /// <param name="args">registration event arguments</param>
        public delegate void ResponseHandler(object obj, RegistrationArgs args);

        /// <summary>
        /// Event to notify of responses
        /// </summary>
        public event ResponseHandler OnResponseComplete;

        /// <summary>
        /// Create new connection class
        /// </summary>
        /// <param name="connectionString">registration server URL</param>
        public RegistrationConnection(String connectionString) {

            mConnectionString = connectionString;
            mRequests = new List<WebRequest>();

            // Replaces the shared download client that any other instance was using.
            mDownloadClient = new WebClient();
        }

        /// <summary>
        /// Cancel any outstanding requests
        /// </summary>
        public void CancelRequests() {
            // Walks from the end so that removing entry i does not shift the entries still to be
            // visited.
            for (int i = mRequests.Count - 1; i > -1; i--) {
                try {
                    mRequests[i].Abort();
                    mRequests.Remove(mRequests[i]);
                } catch (Exception ex) {
                    ClassLogger logger = new ClassLogger(LoggingLibrary.Common, "RegistrationConnection");
                    // A failed abort is logged and the loop goes on. The request stays in the list
                    // until the check below.
                    logger.CreateLogEntry(ex.GetBaseException() as Exception, "CancelRequest", "Error aborting request", ex.Message);
                }
            }
            // Any request whose Abort threw is dropped here by replacing the list. Requests
            // already aborted still have pending callbacks, and those end in their catch blocks.
            if (mRequests.Count > 0) {
                mRequests = new List<WebRequest>();
            }
        }

        /// <summary>
        /// Create the WebRequest object for sending data
        /// </summary>
        /// <returns>request object</returns>
        private WebRequest CreateWebRequest() {
            // An http or https address yields an HttpWebRequest; the same address is used for
            // every action.
            WebRequest request = HttpWebRequest.Create(mConnectionString);
            
            request.Method = mRequestMethod;
            request.ContentType = CONTENTTYPE;
            // Timeout governs only synchronous calls. The asynchronous steps therefore get their
            // own TIMEOUT wait in BeginRequest and GetRequestStream.
            request.Timeout = TIMEOUT;

            // Added before any asynchronous work starts, so IsWaiting and CancelRequests see the
            // request at once.
            mRequests.Add(request);

            return request;
        }

        #region web requests

        /// <summary>
        /// Send a request for the user's information
        /// </summary>
        /// <param name="username">user name</param>
        /// <param name="password">user password</param>
        public void UserLogin(String username, String password) {
            BeginRequest(String.Format("&action={0}&email={1}&pass={2}&language={3}", HttpUtility.UrlEncode(REGFULL), HttpUtility.UrlEncode(username), HttpUtility.UrlEncode(password), LocaleSelector.Instance.Locale.Language), REGFULL, null);
        }

        /// <summary>
        /// Send request for products in anonymous mode
        /// </summary>
        public void GetProducts() {
            // Sends no credentials. The reply goes to ParseProductList, which fills a
            // RegistrationInformation with types and products.
            BeginRequest(String.Format("&action={0}&language={1}", HttpUtility.UrlEncode(GETPRODUCTSANONYMOUSLY), LocaleSelector.Instance.Locale.Language), GETPRODUCTSANONYMOUSLY, null);
        }

        /// <summary>
        /// Send request to create a new user
        /// </summary>
        /// <param name="regInf">Registration information for new user</param>
        public void UserCreate(RegistrationInformation regInf) {
            // Industry is sent as "occupation" and HomeNumber as "phone". The reply goes to
            // ParseMessageResponse, which returns only a status and null info.
            BeginRequest(String.Format("&action={0}&fname={1}&lname={2}&email={3}&pass={4}&phone={5}&address={6}&city={7}&state={8}&zip={9}&company={10}&occupation={11}&country={12}",
                HttpUtility.UrlEncode(REGUSER),
                HttpUtility.UrlEncode(regInf.Contact.FirstName),
                HttpUtility.UrlEncode(regInf.Contact.LastName),
                HttpUtility.UrlEncode(regInf.Contact.EmailAddress),
                HttpUtility.UrlEncode(regInf.Password),
                HttpUtility.UrlEncode(regInf.Contact.HomeNumber),
                HttpUtility.UrlEncode(regInf.Contact.Address.Street),
                HttpUtility.UrlEncode(regInf.Contact.Address.City),
                HttpUtility.UrlEncode(regInf.Contact.Address.State),
                HttpUtility.UrlEncode(regInf.Contact.Address.PostalCode),
                HttpUtility.UrlEncode(regInf.Contact.Company),
                HttpUtility.UrlEncode(regInf.Industry),
                HttpUtility.UrlEncode(regInf.Contact.Address.Country)), REGUSER, null);
        }

        /// <summary>
        /// Send request to update user account
        /// </summary>
        /// <param name="regInf">Registration information for new user</param>
        public void UserUpdate(RegistrationInformation regInf) {
            // This body has no leading "&". It sends edit_user_info as the action but tags the
            // request REGUSER, so its reply is parsed by ParseMessageResponse like a user
            // creation.
            BeginRequest(String.Format("action={0}&fname={1}&lname={2}&email={3}&pass={4}&phone={5}&address={6}&city={7}&state={8}&zip={9}&company={10}&occupation={11}&country={12}",
                HttpUtility.UrlEncode(UPDATEUSERINFO),
                HttpUtility.UrlEncode(regInf.Contact.FirstName),
                HttpUtility.UrlEncode(regInf.Contact.LastName),
                HttpUtility.UrlEncode(regInf.Contact.EmailAddress),
                HttpUtility.UrlEncode(regInf.Password),
                HttpUtility.UrlEncode(regInf.Contact.HomeNumber),
                HttpUtility.UrlEncode(regInf.Contact.Address.Street),
                HttpUtility.UrlEncode(regInf.Contact.Address.City),
                HttpUtility.UrlEncode(regInf.Contact.Address.State),
                HttpUtility.UrlEncode(regInf.Contact.Address.PostalCode),
                HttpUtility.UrlEncode(regInf.Contact.Company),
                HttpUtility.UrlEncode(regInf.Industry),
                HttpUtility.UrlEncode(regInf.Contact.Address.Country)), REGUSER, null);
        }

        /// <summary>
        /// Send request to register a product with the registration server
        /// </summary>
        /// <param name="product">Product being registered</param>
        /// <param name="user">user name for account</param>
        /// <param name="pass">password for account</param>
        public void ProductRegister(Product product, string user, string pass) {
            // The product is carried as the request info. ParseProductResponse returns it, or the
            // product parsed from the reply, and TimeoutCallback passes it back on timeout.
            BeginRequest(String.Format("&action={0}&email={1}&pass={2}&product={3}&serial={4}&nickname={5}&sw_ver={6}",
                HttpUtility.UrlEncode(REGSERIAL),
                HttpUtility.UrlEncode(user), HttpUtility.UrlEncode(pass),
                HttpUtility.UrlEncode(product.ProductType.Model),
                HttpUtility.UrlEncode(product.Serial), 
                HttpUtility.UrlEncode(product.Nickname),
			    HttpUtility.UrlEncode(product.SoftwareVersion)), REGSERIAL, product);
        }

        /// <summary>
        /// Product unregister
        /// </summary>
        /// <param name="product">Product being registered</param>
        /// <param name="user">user name for account</param>
        /// <param name="pass">password for account</param>
        public void ProductUnregister(Product product, string user, string pass) {
            // Same fields as ProductRegister except sw_ver.
            BeginRequest(String.Format("&action={0}&email={1}&pass={2}&product={3}&serial={4}&nickname={5}",
                HttpUtility.UrlEncode(UNREGSERIAL),
                HttpUtility.UrlEncode(user), HttpUtility.UrlEncode(pass),
                HttpUtility.UrlEncode(product.ProductType.Model),
                HttpUtility.UrlEncode(product.Serial),
                HttpUtility.UrlEncode(product.Nickname)), UNREGSERIAL, product);
        }

        /// <summary>
        /// Request to change product group
        /// </summary>
        /// <param name="product">product to change</param>
        /// <param name="user">user name</param>
        /// <param name="pass">passwprd</param>
        /// <param name="regGroup">registration group</param>
        /// <param name="regType">registration type</param>
        public void ProductChangeGroup(Product product, String user, String pass, String regGroup, Boolean regType) {
            // Convert.ToInt32 turns true into 1 and false into 0, so reg_type is sent as a digit
            // without encoding. regGroup is meant to be one of the group constants above.
            BeginRequest(String.Format("&action={0}&email={1}&pass={2}&serial={3}&reg_group={4}&reg_type={5}",
                HttpUtility.UrlEncode(REGGROUP),
                HttpUtility.UrlEncode(user), HttpUtility.UrlEncode(pass),
                HttpUtility.UrlEncode(product.Serial),
			    HttpUtility.UrlEncode(regGroup), Convert.ToInt32(regType)), REGGROUP, product);
        }

        /// <summary>
        /// Send request to change product nickname
        /// </summary>
        /// <param name="product">Product being changed</param>
        /// <param name="user">user name for account</param>
        /// <param name="pass">password for account</param>
        public void ProductChangeNick(Product product, string user, string pass) {
            // Only the serial identifies the product; the nickname sent is the product's current
            // Nickname.
            BeginRequest(String.Format("&action={0}&email={1}&pass={2}&serial={3}&nickname={4}",
                HttpUtility.UrlEncode(REGNICKNAME),
                HttpUtility.UrlEncode(user), HttpUtility.UrlEncode(pass),
                HttpUtility.UrlEncode(product.Serial),
			    HttpUtility.UrlEncode(product.Nickname)), REGNICKNAME, product);
        }

        /// <summary>
        /// Send request to update product with latest information
        /// </summary>
        public void UpdateProduct(Product product, string user, string pass) {
            // Sends the product's current nickname and software version for the given serial.
            BeginRequest(String.Format("&action={0}&email={1}&pass={2}&serial={3}&nickname={4}&sw_ver={5}",
                HttpUtility.UrlEncode(UPDATESERIAL),
                HttpUtility.UrlEncode(user), HttpUtility.UrlEncode(pass),
                HttpUtility.UrlEncode(product.Serial),
			    HttpUtility.UrlEncode(product.Nickname),
			    HttpUtility.UrlEncode(product.SoftwareVersion)), UPDATESERIAL, product);
        }

        /// <summary>
        /// Send asynchronous request
        /// </summary>
        /// <param name="requestString">string to send</param>
        private void BeginRequest(String requestString, String type, Object info) {
            // Creating the request also adds it to mRequests.
            WebRequest request = CreateWebRequest();
            RegistrationRequest regRequest = new RegistrationRequest();
            regRequest.request = request;
            // The body is encoded now and written later in GetRequestStream.
            regRequest.data = mEncoding.GetBytes(requestString);
            regRequest.type = type;
            regRequest.info = info;

            // regRequest is the async state. It reaches GetRequestStream, GetResponse and
            // TimeoutCallback alike.
            IAsyncResult resultObject = request.BeginGetRequestStream(GetRequestStream, regRequest);
            // Runs once, because executeOnlyOnce is true. If the stream request completes first,
            // TimeoutCallback gets timedOut false and does nothing. After 15000 ms without
            // completion it aborts the request and raises TIMEOUT.
            ThreadPool.RegisterWaitForSingleObject(resultObject.AsyncWaitHandle, TimeoutCallback, regRequest, TIMEOUT, true);
        }

        /// <summary>
        /// Second stage: writes the body into the request stream, then starts the response with its
        /// own timeout wait.
        /// </summary>
        private void GetRequestStream(IAsyncResult asyncResult) {

            try {
                RegistrationRequest request = (RegistrationRequest)asyncResult.AsyncState;
                WebRequest webRequest = request.request;
                byte[] data = request.data;

                // Throws if the request was aborted or the connection failed, which sends control
                // to the catch below.
                Stream postStream = webRequest.EndGetRequestStream(asyncResult);
                postStream.Write(data, 0, data.Length);
                // The body has to be closed before the response is requested.
                postStream.Close();

                IAsyncResult resultObject = webRequest.BeginGetResponse(GetResponse, request);
                ThreadPool.RegisterWaitForSingleObject(resultObject.AsyncWaitHandle, TimeoutCallback, request, TIMEOUT, true);

            } catch (Exception ex) {
                ClassLogger logger = new ClassLogger(LoggingLibrary.Common, "RegistrationConnection");
                logger.CreateLogEntry(ex.GetBaseException() as Exception, "GetRequestStream", "Error in request stream callback", ex.Message);
                // Uses an "as" cast so that an unexpected state cannot throw inside the handler.
                RegistrationRequest failedRequest = asyncResult.AsyncState as RegistrationRequest;
                if (failedRequest != null) {
                    mRequests.Remove(failedRequest.request);
                }
                // Raised with null info, so a failed product request does not return its product.
                // A request aborted by TimeoutCallback or CancelRequests also ends here, so
                // handlers can see a GENERIC_FAIL after a TIMEOUT for the same request.
                OnResponseComplete(this, new RegistrationArgs(RegStatus.GENERIC_FAIL, null));
            }
        }

        /// <summary>
        /// Final stage: reads the whole reply, parses it according to the stored action, raises
        /// OnResponseComplete and removes the request from mRequests.
        /// </summary>
        private void GetResponse(IAsyncResult asyncResult) {

            try {
                RegistrationRequest request = (RegistrationRequest)asyncResult.AsyncState;
                WebRequest webRequest = request.request;

                // Throws a WebException for HTTP error statuses and for aborted requests; both go
                // to the catch and raise GENERIC_FAIL.
                WebResponse response = webRequest.EndGetResponse(asyncResult);
                Stream responseStream = response.GetResponseStream();
                if (responseStream == null) {
                    // With no response stream the request is removed but no event is raised.
                    mRequests.Remove(webRequest);
                    return;
                }
                StreamReader readStream = new StreamReader(responseStream, mEncoding);
                // The reply is read as one string, and each parser parses it again from the start.
                String responseString = readStream.ReadToEnd();
                // Closing the reply frees its connection for the next request.
                response.Close();

                // Action strings are compared by value. A type matched by no branch raises no
                // event, but the request is still removed below.
                if (request.type == REGFULL) {
                    RegistrationArgs regArgs = ParseUserInfoResponse(responseString);
                    OnResponseComplete(this, regArgs);
                } else if (request.type == REGUSER) {
                    RegistrationArgs regArgs = ParseMessageResponse(responseString);
                    OnResponseComplete(this, regArgs);
                } else if (request.type == REGSERIAL || request.type == REGGROUP || 
                	request.type == UPDATESERIAL || request.type == REGNICKNAME || request.type == UNREGSERIAL) {
                    // All five product actions share one parser and pass back the product stored
                    // with the request.
                    RegistrationArgs regArgs = ParseProductResponse(responseString, request.info);
                    OnResponseComplete(this, regArgs);
                } else if (request.type == GETPRODUCTSANONYMOUSLY) {
                    RegistrationArgs regArgs = ParseProductList(responseString);
                    OnResponseComplete(this, regArgs);
                }
                // Removed only after the event is raised, so IsWaiting is still true inside
                // handlers.
                mRequests.Remove(webRequest);

            } catch (Exception ex) {
                ClassLogger logger = new ClassLogger(LoggingLibrary.Common, "RegistrationConnection");
                logger.CreateLogEntry(ex.GetBaseException() as Exception, "GetResponse", "Error in response callback", ex.Message);
                RegistrationRequest failedRequest = asyncResult.AsyncState as RegistrationRequest;
                if (failedRequest != null) {
                    mRequests.Remove(failedRequest.request);
                }
                OnResponseComplete(this, new RegistrationArgs(RegStatus.GENERIC_FAIL, null));
            }
        }

        /// <summary>
        /// Wait callback for both asynchronous stages; acts only when the wait ran out before the
        /// stage completed.
        /// </summary>
        private void TimeoutCallback(Object state, Boolean timedOut) {
            if (!timedOut) return;
            RegistrationRequest request = (RegistrationRequest)state;

            if (request == null) return;
            // Aborts the request, removes it and reports TIMEOUT with the request's info, which is
            // the product for product actions and null otherwise.
            request.request.Abort();
            mRequests.Remove(request.request);

            OnResponseComplete(this, new RegistrationArgs(RegStatus.TIMEOUT, request.info));
        }

        #endregion web requests

        #region response parsing

        //parses product settings
        private RegistrationArgs ParseProductResponse(String responseString, Object info) {
            RegStatus currStatus = RegStatus.GENERIC_FAIL;
            //try to parse the product from our last request
            Product prod = new Product(new ProductType("Unknown", "UNK"));
            if (info is Product) {
                prod = (Product)info;
            }

            if (!String.IsNullOrEmpty(responseString)) {
                currStatus = ParseReturnInfo(responseString);

                if (currStatus == RegStatus.SERIAL_REGISTERED || currStatus == RegStatus.GROUP_REGISTERED ||
                    currStatus == RegStatus.GROUP_UNREGISTERED || currStatus == RegStatus.SERIAL_NICKNAME_UPDATED ||
                    currStatus == RegStatus.SERIAL_UNREGISTERED) {

                    //now try to parse the response information if success
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, external entities and DTDs referenced by the reply are not
                    // fetched.
                    doc.XmlResolver = null;
                    doc.LoadXml(responseString);
				
                    // Only the first ProductCategory under the Registration root is read. Without
                    // one, the status is returned with the request's product.
                    XmlNode catNode = doc.SelectSingleNode("Registration/ProductCategory");
                    if (catNode == null) return new RegistrationArgs(currStatus, prod);
				
                    ProductCategory cat = ParseCategory(catNode);

                    //for each level
                    foreach (XmlNode typeNode in catNode.ChildNodes) {
                        ProductType type = ParseType(typeNode, cat);
                        //each product's attributes are contained with "RegisteredProduct" tag
                        foreach (XmlNode childNode in typeNode) {
                            // The name is matched in lowercase; other children of a type node,
                            // such as ValidGroups, are skipped.
                            if (childNode.Name.ToLowerInvariant() != "registeredproduct") continue;

                            Product newProd = ParseProduct(childNode, type);

                            if (newProd != null) {
                                // Copied from the product held so far, so any latest_sw or
                                // required_sw values parsed from the reply are overwritten by the
                                // request product's values. If there are two RegisteredProduct
                                // nodes, the second is returned.
                                newProd.LatestSoftwareVersion = prod.LatestSoftwareVersion;
                                newProd.IntermediateSoftwareVersion = prod.IntermediateSoftwareVersion;
                                prod = newProd;
                            }
                        }
                    }
                }
            }

            // An empty reply returns GENERIC_FAIL. Any other status returns as parsed, together
            // with the request's product.
            return new RegistrationArgs(currStatus, prod);
        }

        //parses response string in the product list
        private RegistrationArgs ParseProductList(String responseString) {
            RegStatus currStatus = RegStatus.GENERIC_FAIL;
            RegistrationInformation regInfo = new RegistrationInformation();

            if (!String.IsNullOrEmpty(responseString)) {
                currStatus = ParseReturnInfo(responseString);

                if (currStatus == RegStatus.USER_SUCCESS || currStatus == RegStatus.PRODUCTS_SUCCESS) {
                    regInfo = GetProducts(responseString);
                }

                // Any non-empty reply ends with PRODUCTS_SUCCESS, whatever ParseReturnInfo
                // returned, so the list can be empty with a success status. An empty reply gives
                // GENERIC_FAIL with a TIMEOUT selection.
                currStatus = RegStatus.PRODUCTS_SUCCESS;
                regInfo.Selection = new RegistrationMessage(currStatus);
            } else {
                regInfo.Selection = new RegistrationMessage(RegStatus.TIMEOUT);
            }

            return new RegistrationArgs(currStatus, regInfo);
        }

        //parses response string to get registration info
        private RegistrationArgs ParseUserInfoResponse(String responseString) {
            RegStatus currStatus = RegStatus.GENERIC_FAIL;
            RegistrationInformation regInfo = new RegistrationInformation();

            if (!String.IsNullOrEmpty(responseString)) {
                currStatus = ParseReturnInfo(responseString);

                if (currStatus == RegStatus.USER_SUCCESS) {
                    regInfo = ParseRegInfo(responseString);
                }

                regInfo.Selection = new RegistrationMessage(currStatus);
            } else {
                regInfo.Selection = new RegistrationMessage(RegStatus.TIMEOUT);
            }
            return new RegistrationArgs(currStatus, regInfo);
        }

        /// <summary>
        /// Reads the status the same way as ParseReturnInfo, but logs parse errors and turns them
        /// into GENERIC_FAIL. It returns null info, and an empty reply gives UNKNOWN_STATUS.
        /// </summary>
        private RegistrationArgs ParseMessageResponse(String responseString) {
            RegStatus currStatus = RegStatus.UNKNOWN_STATUS;
            if (!String.IsNullOrEmpty(responseString)) {
                using (XmlReader reader = XmlReader.Create(new StringReader(responseString))) {

                    try {
                        // The value of the first attribute of ReturnCode is taken as the result
                        // code, whatever that attribute is named.
                        reader.ReadToFollowing("ReturnCode");
                        reader.MoveToFirstAttribute();
                        String responseInfo = reader.Value;

                        if (responseInfo != RETURNSUCCESS) {
                            // A description attribute overrides the code. code SUCCESS with
                            // description SERIAL_REGISTERED gives SERIAL_REGISTERED; SUCCESS with
                            // no description gives GENERIC_SUCCESS; any other code with no
                            // description gives GENERIC_FAIL.
                            currStatus = reader.GetAttribute("description") != null ? ParseRegStatus(reader.GetAttribute("description")) : RegStatus.GENERIC_FAIL;
                        } else {
							currStatus = reader.GetAttribute("description") != null ? ParseRegStatus(reader.GetAttribute("description")) : RegStatus.GENERIC_SUCCESS;
                        }
                    } catch (Exception ex) {
                        currStatus = RegStatus.GENERIC_FAIL;
                        ClassLogger logger = new ClassLogger(LoggingLibrary.Common, "RegistrationConnection");
                        logger.CreateLogEntry(ex.GetBaseException() as Exception, "ParseMessageResponse", "Error parsing return code", ex.Message);
                    }
                }
            }
            return new RegistrationArgs(currStatus, null);
        }

        //parses returned string for statud code
        private static RegStatus ParseReturnInfo(String xmlString) {
            RegStatus currStatus = RegStatus.UNKNOWN_STATUS;
            if (String.IsNullOrEmpty(xmlString)) return currStatus;

            using (XmlReader reader = XmlReader.Create(new StringReader(xmlString))) {

                try {
                    reader.ReadToFollowing("ReturnCode");
                    reader.MoveToFirstAttribute();
                    String responseInfo = reader.Value;

                    if (responseInfo != RETURNSUCCESS) {
                        currStatus = reader.GetAttribute("description") != null ? ParseRegStatus(reader.GetAttribute("description")) : RegStatus.GENERIC_FAIL;
                    } else {
                        currStatus = reader.GetAttribute("description") != null ? ParseRegStatus(reader.GetAttribute("description")) : RegStatus.GENERIC_SUCCESS;
                    }
                    return currStatus;
                } catch (Exception) {
                    return currStatus;
                }
            }
        }

        //parses the regstatus code
        private static RegStatus ParseRegStatus(String status) {
            RegStatus currStatus = RegStatus.UNKNOWN_STATUS;

            // Enum.IsDefined matches names case-sensitively, so "serial_registered" gives
            // UNKNOWN_STATUS even though Enum.Parse is asked to ignore case.
            if (Enum.IsDefined(typeof(RegStatus), status)) {
                currStatus = (RegStatus)Enum.Parse(typeof(RegStatus), status, true);
            }

            return currStatus;
        }

        /// <summary>
        /// Gets registration info from an xml string
        /// </summary>
        /// <param name="xmlString">xml string  to parse</param>
        /// <returns>registration informtaion</returns>
        private static RegistrationInformation ParseRegInfo(String xmlString) {
            RegistrationInformation info = new RegistrationInformation();

            try {
                if (String.IsNullOrEmpty(xmlString)) {
                    return info;
                }

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xmlString);

                // Replaces the empty info. ParseContact returns empty info when there is no User
                // element.
                info = ParseContact(doc.SelectSingleNode("/Registration/User"));
			
                XmlNodeList catList = doc.SelectNodes("Registration/ProductCategory");
                if (catList == null) return info;

                foreach (XmlNode catNode in catList) {
                    ProductCategory cat = ParseCategory(catNode);
                    // Non-element children such as comments have null Attributes, so ParseType
                    // returns null for them. They have no children, so no product is read from
                    // them.
                    foreach (XmlNode typeNode in catNode.ChildNodes) {
                        ProductType type = ParseType(typeNode, cat);
                        if (type != null) {
                            // Types are added even when they hold no registered products.
                            info.AddProductType(type);
                        }
                        foreach (XmlNode childNode in typeNode) {
                            if (childNode.Name.ToLowerInvariant() != "registeredproduct") continue;

                            Product prod = ParseProduct(childNode, type);
                            if (prod != null) {
                                info.AddProduct(prod);
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                ClassLogger logger = new ClassLogger(LoggingLibrary.Common, "RegistrationConnection");
                logger.CreateLogEntry(ex.GetBaseException() as Exception, "GetRegInfo", "Error parsing user information", ex.Message);
            }

            return info;
        }

        /// <summary>
        /// Gets the contact information from the user node
        /// </summary>
        /// <param name="node">user xml node</param>
        /// <returns>contact information</returns>
        private static RegistrationInformation ParseContact(XmlNode node) {
            RegistrationInformation info = new RegistrationInformation();

            try {
                if (node == null || node.Attributes == null) return info;

                foreach (XmlAttribute attr in node.Attributes) {
                    switch (attr.Name) {
                        case "firstname":
                            info.Contact.FirstName = Regex.Unescape((attr.Value));
                            break;
                        case "lastname":
                            info.Contact.LastName = Regex.Unescape((attr.Value));
                            break;
                        case "email":
                            info.Contact.EmailAddress = Regex.Unescape((attr.Value));
                            break;
                        case "company":
                            info.Contact.Company = Regex.Unescape((attr.Value));
                            break;
                        case "phone":
                            info.Contact.HomeNumber = Regex.Unescape((attr.Value));
                            break;
                        case "country":
                            info.Contact.Address.Country = Regex.Unescape((attr.Value));
                            break;
                        case "address":
                            info.Contact.Address.Street = Regex.Unescape((attr.Value));
                            break;
                        case "city":
                            info.Contact.Address.City = Regex.Unescape((attr.Value));
                            break;
                        case "state":
                            info.Contact.Address.State = Regex.Unescape((attr.Value));
                            break;
                        case "zip":
                            info.Contact.Address.PostalCode = Regex.Unescape((attr.Value));
                            break;
                        case "occupation":
                            info.Industry = Regex.Unescape((attr.Value));
                            break;
                        case "rusr":
                            if (!String.IsNullOrEmpty(attr.Value)) {
                                // String.Join with "@" gives the value, then "@", then
                                // ReportEmailSuffix; rusr "abc" gives "abc@" followed by the
                                // suffix. An empty value leaves WebAddress untouched.
                                info.Contact.WebAddress = String.Join("@", Regex.Unescape((attr.Value)), Utilities.ReportEmailSuffix);
                            }
                            break;
                        case "rkey":
                            info.ReportKey = Regex.Unescape((attr.Value));
                            break;
                        case "registerdate":
                            // An unparseable date only leaves RegisterDate unset, and the
                            // remaining attributes are still read. DateTime.Parse uses the current
                            // culture.
                            try {
                                info.RegisterDate = DateTime.Parse(Regex.Unescape((attr.Value)));
                            } catch (Exception) {}
                            break;
                    }
                }
            } catch (Exception ex) {
                ClassLogger logger = new ClassLogger(LoggingLibrary.Common, "RegistrationConnection");
                logger.CreateLogEntry(ex.GetBaseException() as Exception, "GetRegUserInformation", "Error parsing user information", ex.Message);
            }
            return info;
        }

        /// <summary>
        /// Gets product information from returned string
        /// </summary>
        /// <param name="xmlString">xml string</param>
        /// <returns>registrationInformation</returns>
        private static RegistrationInformation GetProducts(String xmlString) {
            RegistrationInformation info = new RegistrationInformation();

            try {
                if (String.IsNullOrEmpty(xmlString)) {
                    return info;
                }

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xmlString);

                XmlNodeList catList = doc.SelectNodes("Registration/ProductCategory");
                if (catList == null) return info;

                foreach (XmlNode catNode in catList) {
                    ProductCategory cat = ParseCategory(catNode);
                    foreach (XmlNode typeNode in catNode.ChildNodes) {
                        ProductType type = ParseType(typeNode, cat);
                        if (type != null) {
                            info.AddProductType(type);
                        }
                        foreach (XmlNode childNode in typeNode) {
                            if (childNode.Name.ToLowerInvariant() != "registeredproduct") continue;

                            Product prod = ParseProduct(childNode, type);
                            if (prod != null) {
                                info.AddProduct(prod);
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                ClassLogger logger = new ClassLogger(LoggingLibrary.Common, "RegistrationConnection");
                logger.CreateLogEntry(ex.GetBaseException() as Exception, "GetProducts", "Error parsing product information", ex.Message);
            }

            return info;
        }

        //parses product from response node
        private static Product ParseProduct(XmlNode node, ProductType type) {
            if (node == null || node.Attributes == null) return null;
            Product prod = new Product(type);

            try {
                foreach (XmlAttribute attr in node.Attributes) {
                    switch (attr.Name) {
                        case "serial":
                            prod.Serial = Regex.Unescape(attr.Value);
                            prod.Registered = true;
                            break;
                        case "nickname":
                            prod.Nickname = Regex.Unescape(attr.Value);
                            break;
                        case "sw_ver":
                            prod.SoftwareVersion = Regex.Unescape(attr.Value);
                            break;
                        case "latest_sw":
                            prod.LatestSoftwareVersion = Regex.Unescape(attr.Value);
                            break;
                        case "reg_date":
                            prod.DateRegistered = DateTime.Parse(Regex.Unescape(attr.Value));
                            break;
                        case "required_sw":
                            prod.IntermediateSoftwareVersion = Regex.Unescape(attr.Value);
                            break;
                    }
                }

                //get the groups for the product
                XmlNode groupNode = node.SelectSingleNode("Groups");
                prod = ParseProductGroups(groupNode, prod);
            } catch (Exception ex) {
                ClassLogger logger = new ClassLogger(LoggingLibrary.Common, "RegistrationConnection");
                logger.CreateLogEntry(ex.GetBaseException() as Exception, "GetRegProduct", "Error parsing product information", ex.Message);
            }

            // Runs on the error path as well, after all parsed values are assigned.
            prod.ResetChanged();
            return prod;
        }

        //parses product groups
        private static Product ParseProductGroups(XmlNode node, Product product) {
            if (node == null || node.Attributes == null) return product;

            try {
                foreach (XmlNode child in node.ChildNodes) {
                    if (child.Name.ToLowerInvariant() != "group") continue;

                    if (child.Attributes != null)
                        foreach (XmlAttribute attr in child.Attributes) {
                            switch (attr.Value.ToLowerInvariant()) {
                                case BETAGROUP:
                                    product.Beta = true;
                                    break;
                                //default doesn't get set, default is not saved on the server
                                default:
                                    break;
                            }
                        }
                }
            } catch (Exception ex) {
                ClassLogger logger = new ClassLogger(LoggingLibrary.Common, "RegistrationConnection");
                logger.CreateLogEntry(ex.GetBaseException() as Exception, "ParseProductGroup", "Error parsing product groups", ex.Message);
            }

            return product;
        }

        //parses product groups
        private static ProductType ParseProductGroups(XmlNode node, ProductType type) {
            if (node == null || node.Attributes == null) return type;


            try {
                foreach (XmlNode child in node.ChildNodes) {
                    if (child.Name.ToLowerInvariant() != "validgroups") continue;

                    foreach (XmlNode group in child) {
                        if (group.Attributes != null)
                            foreach (XmlAttribute attr in group.Attributes) {
                                switch (attr.Value.ToLowerInvariant()) {
                                    case BETAGROUP:
                                        type.HasBeta = true;
                                        break;
                                    //default doesn't get set, default is not saved on the server
                                    default:
                                        break;
                                }
                            }
                    }
                }
            } catch (Exception ex) {
                ClassLogger logger = new ClassLogger(LoggingLibrary.Common, "RegistrationConnection");
                logger.CreateLogEntry(ex.GetBaseException() as Exception, "ParseValidGroups", "Error parsing product groups", ex.Message);
            }

            return type;
        }

        //parses product type from registration node
        private static ProductType ParseType(XmlNode node, ProductCategory category) {
            if (node == null || node.Attributes == null) return null;

            ProductType type = new ProductType(category);

            try {
                foreach (XmlAttribute attr in node.Attributes) {
                    switch (attr.Name) {
                        case "name":
                            type.Name = Regex.Unescape(attr.Value);
                            break;
                        case "model":
                            type.Model = Regex.Unescape(attr.Value);
                            break;
                        case "image":
                            // Downloads or refreshes the image synchronously on the callback
                            // thread, and stores the local path or, on failure, the original
                            // location.
                            type.ImageLocation = CacheImage(Regex.Unescape(attr.Value));
                            break;
                        case "url":
                            type.ProductUrl = Regex.Unescape(attr.Value);
                            break;
                        case "description":
                            type.Description = Regex.Unescape(attr.Value);
                            break;
                        case "sw_ver":
                            type.SoftwareVersion = Regex.Unescape(attr.Value);
                            break;
                        case "create_date":
                            type.DateCreated = DateTime.Parse(Regex.Unescape(attr.Value));
                            break;
                        case "support_email":
                            type.SupportEmail = Regex.Unescape(attr.Value);
                            break;
                        case "manual_url":
                            type.ManualUrl = Regex.Unescape(attr.Value);
                            break;
                        case "support_url":
                            type.SupportUrl = Regex.Unescape(attr.Value);
                            break;
                        case "has_software":
                            // XmlConvert.ToBoolean accepts only "true", "false", "1" or "0" after
                            // trimming; any other value throws.
                            type.HasSoftware = System.Xml.XmlConvert.ToBoolean(attr.Value);
                            break;
                    }
                }

                //get the groups for the product
                type = ParseProductGroups(node, type);
            } catch (Exception ex) {
                ClassLogger logger = new ClassLogger(LoggingLibrary.Common, "RegistrationConnection");
                logger.CreateLogEntry(ex.GetBaseException() as Exception, "ParseType", "Error parsing product type", ex.Message);
            }

            return type;
        }

        //parses product category from response string
        private static ProductCategory ParseCategory(XmlNode node) {
            // Name "Unknown" and abbreviation "UNK" stay when the node has no attributes or the
            // attributes are missing.
            ProductCategory cat = new ProductCategory("Unknown", "UNK");
            if (node == null || node.Attributes == null) return cat;

            try {
                foreach (XmlAttribute attr in node.Attributes) {
                    switch (attr.Name) {
                        case "name":
                            cat.Name = Regex.Unescape(attr.Value);
                            break;
                        case "abbr":
                            cat.Abbreviation = Regex.Unescape(attr.Value);
                            break;
                    }
                }
            } catch (Exception ex) {
                ClassLogger logger = new ClassLogger(LoggingLibrary.Common, "RegistrationConnection");
                logger.CreateLogEntry(ex.GetBaseException() as Exception, "ParseCategory", "Error parsing product category", ex.Message);
            }

            return cat;
        }

        //returns the locally cached copy of the image, or the given location if it cannot be cached
        private static String CacheImage(String location) {
            if (String.IsNullOrEmpty(location))
                return location;

            try {
                if (!Directory.Exists(mExternalCacheLocation)) {
                    Directory.CreateDirectory(mExternalCacheLocation);
                }

                string filename = Path.GetFileName(location);
                if (String.IsNullOrEmpty(filename)) {
                    return location;
                }
                string fullLocation = Path.Combine(mExternalCacheLocation, filename);
                
                //image doesn't exist
                if (!File.Exists(fullLocation)) {
                    mDownloadClient.DownloadFile(location, fullLocation);
                } else if (Utilities.GetRemoteFileSize(location) != Utilities.GetFileSize(fullLocation)) {
                	string directory = Path.GetDirectoryName(fullLocation);
					if (String.IsNullOrEmpty(directory)) {
						return fullLocation;
					}
                    string nLoc = Path.Combine(directory, Path.GetFileNameWithoutExtension(fullLocation));
                    // Random.Next gives a non-negative integer, so item.png is downloaded as
                    // item_<number>.png.
                    nLoc += String.Format("_{0}", new Random().Next());
                    nLoc += Path.GetExtension(fullLocation);
                    mDownloadClient.DownloadFile(location, nLoc);
                    try {
                        // If the copy or the delete fails, the freshly downloaded temporary file
                        // is returned in place of the cached one.
                        File.Copy(nLoc, fullLocation, true);
                        File.Delete(nLoc);
                    } catch {
                        fullLocation = nLoc;
                    }
                }
                return fullLocation;
            } catch (Exception ex) {
                ClassLogger logger = new ClassLogger(LoggingLibrary.Common, "RegistrationConnection");
                logger.CreateLogEntry(ex.GetBaseException() as Exception, "CacheImage", "Error caching imge", ex.Message);
                return location;
            }
        }

        #endregion
    }
}
