namespace PrinoTia.Model.Registration.Remote
{
    using AlbeLix.Models;
    using PrinoTia.Model.Models;
    using Enums;
    using Helper;
    using Interfaces;
    using Models;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Sends newsletter and activation-link requests through the endpoint and turns each HTTP
    /// status code, plus the raw JSON meta and data strings, into a status object. It holds no
    /// state besides the endpoint and the fixed routes.
    /// </summary>
    public class RemoteRegistrationService : IRemoteRegistrationService
    {
        #region Members

        private IRemoteRegistrationEndpoint _remoteRegistrationEndpoint;
        /// <summary>
        /// The {0} placeholder receives the address after ApplyEncoding, so the e-mail travels as a
        /// path segment, not as a query value.
        /// </summary>
        private readonly string _routeUserInNewsletter = "/newslettersubscribers/{0}/enabled";
        private readonly string _routeSendActivationLink = "/registrations";
        /// <summary>
        /// Sent with every request built by this class, both the GET and the POST.
        /// </summary>
        private readonly string _accessToken = "YOUR_ACCESS_TOKEN";

        #endregion Members

        #region Constructor

        /// <summary>
        /// Constructor (parameterized).
        /// </summary>
        /// <param name="remoteRegistrationEndpoint">The <see cref="IRemoteRegistrationEndpoint"/> to use.</param>
        public RemoteRegistrationService(IRemoteRegistrationEndpoint remoteRegistrationEndpoint)
        {
            _remoteRegistrationEndpoint = remoteRegistrationEndpoint;
        }

        #endregion Constructor

        #region Methods - Public

        /// <summary>
        /// Checks if the given email is subscribed to the newsletter.
        /// </summary>
        /// <param name="eMail">Email address for check.</param>
        /// <param name="appInformation">Mandatory parameter, represents the informations of the executed application.</param>
        /// <param name="cultureInfo">Mandatory parameter, represents the culture info of the current thread.</param>
        /// <param name="cancellationToken">Does this service accept cancellation requests by the user.</param>
        /// <returns>A <see cref="IsUserInNewsletterResponse"/> containing the information if the user is in the newsletter.</returns>
        public async Task<IsUserInNewsletterResponse> IsUserInNewsletter(string eMail, AppInformation appInformation, CultureInfo cultureInfo, CancellationToken cancellationToken)
        {
            // Only the address is required here. A null appInformation just leaves out the
            // user-agent header.
            Guard.ThrowIfNullOrWhitespace(eMail, nameof(eMail));

            Dictionary<string, string> headers = new Dictionary<string, string>();

            // The header is optional on this call. SendActivationLink rejects a null
            // appInformation instead.
            if (appInformation != null)
                headers.Add("x-abs-useragent",
                            AlbeLix.Helper.UserAgentHelper.CreateUserAgentHeaderValue(appInformation));

            // A GET carries no body, so values stay null and the route alone identifies the
            // subscriber.
            RemoteEndpointRequest remote = new RemoteEndpointRequest(
                route: string.Format(_routeUserInNewsletter, ApplyEncoding(eMail)),
                values: null,
                accessToken: _accessToken,
                additionalHeaders: headers);

            RemoteEndpointResponse response = await _remoteRegistrationEndpoint.Request(remote, RemoteRequestType.Get);

            // Only the status code and Data are read for this call. Meta is not looked at.
            return ParseIsUserInNewsletterResponse(response);
        }

        /// <summary>
        /// Applies the necessary encodings onto the given email-string.
        /// </summary>
        /// <param name="eMail">String with email address to encode.</param>
        /// <returns>Returns the encoded string.</returns>
        private string ApplyEncoding(string eMail)
        {
            // A null or blank value is returned unchanged. Through IsUserInNewsletter this cannot
            // happen, because the guard has already rejected it.
            if(string.IsNullOrWhiteSpace(eMail))
            {
                // return empty string if none is given, i.e. null
                return eMail;
            }

            eMail = eMail.Replace("+", "%2B");

            return eMail;
        }

        /// <summary>
        /// Handles the response of the endpoint for the call on 
        /// <see cref="IsUserInNewsletter(string, AppInformation, CultureInfo, CancellationToken)"/>.
        /// </summary>
        /// <param name="response">Response of the endpoint.</param>
        /// <returns>A <see cref="IsUserInNewsletterResponse"/> containing the newsletter status of the user.</returns>
        private IsUserInNewsletterResponse ParseIsUserInNewsletterResponse(RemoteEndpointResponse response)
        {
            // Every case, including default, assigns this, so the method never returns null.
            IsUserInNewsletterResponse resulst = null;

            switch(response.ResponseCode)
            {
                case 200: // ok
                    {
                        // evaluate data 
                        IsUserInNewsletterResponseData result = JsonConvert.DeserializeObject<IsUserInNewsletterResponseData>(response.Data);

                        if (result != null && result.Enabled)
                            resulst = new IsUserInNewsletterResponse(UserInNewsletterStatus.Ok);
                        else
                            resulst = new IsUserInNewsletterResponse(UserInNewsletterStatus.NotInNewsletter);

                        break;
                    }
                // Gives the same status as a disabled subscription, so callers cannot tell an
                // unknown address from one that is switched off.
                case 404: // not found
                    {
                        resulst = new IsUserInNewsletterResponse(UserInNewsletterStatus.NotInNewsletter);
                        break;
                    }
                case 403: // forbidden
                    {
                        resulst = new IsUserInNewsletterResponse(UserInNewsletterStatus.InvalidAccessToken);
                        break;
                    }
                case 429: // too many requests
                    {
                        resulst = new IsUserInNewsletterResponse(UserInNewsletterStatus.TooManyRequests);
                        break;
                    }
                // Every other code, including other 2xx codes and redirects, is reported as a
                // server error.
                default:
                    {
                        resulst = new IsUserInNewsletterResponse(UserInNewsletterStatus.ServerError);
                        break;
                    }
            }

            return resulst;
        }

        /// <summary>
        /// Triggers the sent command to the endpoint.
        /// </summary>
        /// <param name="user">Current user from whom we send the activation link.</param>
        /// <param name="appInformation">Mandatory parameter, represents the informations of the executed application.</param>
        /// <param name="cultureInfo">Mandatory parameter, represents the culture info of the current thread.</param>
        /// <param name="cancellationToken">Used to cancel the async call.</param>
        /// <returns>A <see cref="SendActivationLinkResponse"/> containing the error details, or an empty string if validation is
        /// successful.</returns>
        public async Task<SendActivationLinkResponse> SendActivationLink(User user, AppInformation appInformation,
            CultureInfo cultureInfo, CancellationToken cancellationToken)
        {
            // All three are required because BuildParameters dereferences each of them and the
            // user-agent header is always sent on this call.
            Guard.ThrowIfNull(user, nameof(user));
            Guard.ThrowIfNull(appInformation, nameof(appInformation));
            Guard.ThrowIfNull(cultureInfo, nameof(cultureInfo));

            // build parameters
            Dictionary<string, string> parameters = BuildParameters(user, appInformation, cultureInfo);

            // Unlike the newsletter check, this header is always present.
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("x-abs-useragent",
                        AlbeLix.Helper.UserAgentHelper.CreateUserAgentHeaderValue(appInformation)); 

            // build request
            RemoteEndpointRequest remote = new RemoteEndpointRequest(
                route: _routeSendActivationLink,
                values: parameters,
                accessToken: _accessToken,
                additionalHeaders: headers);

            // send request to endpoint
            RemoteEndpointResponse response = await _remoteRegistrationEndpoint.Request(remote, RemoteRequestType.Post);

            // parse response and return to viewmodel
            return ParseSendActivationLinkResponse(response);
        }

        #endregion Methods - Public

        #region Methods - Private

        /// <summary>
        /// Builds the parameters for the post endpoint.
        /// </summary>
        /// <param name="user">Current user from whom we request the activation link.</param>
        /// <param name="appInformation">Mandatory parameter, represents the informations of the executed application.</param>
        ///<param name="cultureInfo">Mandatory parameter, represents the culture info of the current thread.</param>
        /// <returns>A dictionary, which contains the key-value pair as given by the endpoint.</returns>
        private Dictionary<string, string> BuildParameters(User user, AppInformation appInformation, CultureInfo cultureInfo)
        {
            // All keys are distinct literals, so Add cannot throw for a duplicate key. Values are
            // passed on as they are, including null user fields.
            Dictionary<string, string> parameters = new Dictionary<string, string>();

            // CultureInfo.ToString returns the culture name, for example "de-DE".
            parameters.Add("language", cultureInfo.ToString());
            parameters.Add("user_email", user.Email);
            parameters.Add("application_id", appInformation.AppId.ToString());
            parameters.Add("application_name", appInformation.AppName.ToString());
            parameters.Add("user_firstname", user.FirstName);
            parameters.Add("user_lastname", user.LastName);
            parameters.Add("promo_tag", appInformation.PromoTag);
            parameters.Add("guid", user.IxnoTec);

            return parameters;
        }

        /// <summary>
        /// Handles the response of the endpoint for the call on <see cref="SendActivationLink(User, AppInformation, CultureInfo, CancellationToken)"/>.
        /// </summary>
        /// <param name="response">Response of the endpoint.</param>
        /// <returns>A <see cref="SendActivationLinkResponse"/> containing the error details, or an empty string if validation is
        /// successful.</returns>
        private SendActivationLinkResponse ParseSendActivationLinkResponse(RemoteEndpointResponse response)
        {
            // 400, 403 and 429 are all parsed through ParseBaseMeta, and 201 is as well. Each
            // branch decides on its own what a null result from ParseBaseMeta means.
            switch (response.ResponseCode)
            {
                // if the request meta has 201 it was successful
                case 201:
                    return ParseCreatedRequestMeta(response);
                // if the request meta has 400 the server couldn't process the request with the given information
                case 400:
                    return ParseBadRequestMeta(response);
                // if the request meta has 403 the accesstoken had an authentication fault
                case 403:
                    return ParseUnauthorizedMeta(response);
                // if the request meta has 429 the request limit of the ip or email was exceeded
                case 429:
                    return ParseTooManyRequestsMeta(response);
                // if the request meta has 500 the server has encountered an error
                case 500:
                    // The raw meta string is passed on as the message without being deserialized.
                    return new SendActivationLinkResponse(
                        activationLinkStatus: ActivationLinkStatus.ServerError,
                        activationLinkErrorCode: ActivationLinkErrorCode.Error,
                        message: response.Meta,
                        customerMessage: string.Empty,
                        userEmail: string.Empty,
                        language: string.Empty);
                default:
                    break;
            }
            return new SendActivationLinkResponse(
                activationLinkStatus: ActivationLinkStatus.ServerError,
                activationLinkErrorCode: ActivationLinkErrorCode.Error,
                message: string.Empty,
                customerMessage: string.Empty,
                userEmail: string.Empty,
                language: string.Empty);
        }

        /// <summary>
        /// Parses the data of the meta element with the response Code 201.
        /// </summary>
        /// <param name="endpointResponse"> Responsedata as defined in <see cref="RemoteEndpointResponse"/>.</param>
        /// <returns>Result of the request as <see cref="ActivationLinkStatus"/>.</returns>
        private SendActivationLinkResponse ParseCreatedRequestMeta(RemoteEndpointResponse endpointResponse)
        {
            // Starts as Error. ParseBaseMeta overwrites it only when the meta carries an Error
            // object.
            ActivationLinkErrorCode parsedActivationlinkErrorCode = ActivationLinkErrorCode.Error;
            // An empty meta is reported as a server error before any deserialization is attempted.
            if (string.IsNullOrWhiteSpace(endpointResponse.Meta))
                return new SendActivationLinkResponse(activationLinkStatus: ActivationLinkStatus.ServerError,
                    activationLinkErrorCode: ActivationLinkErrorCode.None,
                    message: "Meta-Element was null or empty.",
                    customerMessage: string.Empty,
                    userEmail: string.Empty,
                    language: string.Empty);

            // Malformed JSON throws out of SendActivationLink. A literal JSON null yields null,
            // which ParseBaseMeta turns into a server-error result.
            ResponseMeta parsedResponseMeta = JsonConvert.DeserializeObject<ResponseMeta>(endpointResponse.Meta);

            // parse base meta information
            SendActivationLinkResponse parsedResult = ParseBaseMeta(parsedResponseMeta, ref parsedActivationlinkErrorCode);

            // if there was an error in the base meta information 
            if (parsedResult == null)
            {
                // A 201 whose meta is a well-formed error (Status false) ends up here. Error is
                // non-null here because ParseBaseMeta returned null.
                parsedResult = new SendActivationLinkResponse(activationLinkStatus: ActivationLinkStatus.InvalidAccessToken,
                    activationLinkErrorCode: parsedActivationlinkErrorCode,
                    message: parsedResponseMeta.Error.Message,
                    customerMessage: parsedResponseMeta.Error.CustomerMessage,
                    userEmail: string.Empty,
                    language: string.Empty);
            }
            else // otherwiese the base meta information are valid
            {
                // if the status is true then everything is okay, otherwise we show the error message, contained in the meta field, to the user
                if (parsedResponseMeta.Status)
                {
                    // Status true is the expected success on 201. The "Status was true" result
                    // from ParseBaseMeta is discarded, and the data decides the outcome.
                    parsedResult = ParseCreatedRequestData(parsedResponseMeta, endpointResponse.Data);
                }
            }

            return parsedResult;
        }

        /// <summary>
        /// Parses the data of the data element with the response Code 201.
        /// </summary>
        /// <param name="responseMeta">Positiv Response of the endpoint call on 
        /// <see cref="SendActivationLink(User, AppInformation, CultureInfo, CancellationToken)"/>.</param>
        /// <param name="data">Server respone.</param>
        /// <returns>Result of the request as <see cref="ActivationLinkStatus"/></returns>
        private SendActivationLinkResponse ParseCreatedRequestData(
            ResponseMeta responseMeta,
            string data)
        {
            SendActivationLinkResponse parsedActivationlinkStatus = null;
            // A 201 without a body counts as a server error even when the meta reported success.
            if (string.IsNullOrWhiteSpace(data))
            {
                parsedActivationlinkStatus = new SendActivationLinkResponse(activationLinkStatus: ActivationLinkStatus.ServerError,
                    activationLinkErrorCode: ActivationLinkErrorCode.Error,
                    message: "Received 201, but misses data.",
                    customerMessage: string.Empty,
                    userEmail: string.Empty,
                    language: string.Empty);
                return parsedActivationlinkStatus;
            }

            SendActivationLinkResponseData parsedData = JsonConvert.DeserializeObject<SendActivationLinkResponseData>(data);
            // Null when the data is the JSON literal null.
            if (parsedData == null)
            {
                parsedActivationlinkStatus = new SendActivationLinkResponse(activationLinkStatus: ActivationLinkStatus.ServerError,
                    activationLinkErrorCode: ActivationLinkErrorCode.Error,
                    message: "Received 201, but data could not be parsed.",
                    customerMessage: string.Empty,
                    userEmail: string.Empty,
                    language: string.Empty);
                return parsedActivationlinkStatus;
            }

            // UserEmail and Language are copied from the server data and are null when the fields
            // are absent.
            parsedActivationlinkStatus = new SendActivationLinkResponse(activationLinkStatus: ActivationLinkStatus.Created,
                activationLinkErrorCode: ActivationLinkErrorCode.None,
                message: string.Empty,
                customerMessage: string.Empty,
                userEmail: parsedData?.UserEmail,
                language: parsedData?.Language);

            return parsedActivationlinkStatus;
        }

        /// <summary>
        /// Parses the response of <see cref="SendActivationLink(User, AppInformation, CultureInfo, CancellationToken)"/>
        /// if response http code is 403.
        /// </summary>
        /// <param name="endpointResponse"> Responsedata as defined in <see cref="RemoteEndpointResponse"/>.</param>
        /// <returns>Result of the request as <see cref="ActivationLinkStatus"/>.
        /// </returns>
        private SendActivationLinkResponse ParseUnauthorizedMeta(RemoteEndpointResponse endpointResponse)
        {
            ActivationLinkErrorCode parsedActivationlinkErrorCode = ActivationLinkErrorCode.Error;
            if (string.IsNullOrWhiteSpace(endpointResponse.Meta))
                return new SendActivationLinkResponse(activationLinkStatus: ActivationLinkStatus.ServerError,
                    activationLinkErrorCode: ActivationLinkErrorCode.None,
                    message: "Meta-Element was null or empty.",
                    customerMessage: string.Empty,
                    userEmail: string.Empty,
                    language: string.Empty);

            // Malformed JSON throws out of SendActivationLink, the same as on the 201 path.
            ResponseMeta parsedResponseMeta = JsonConvert.DeserializeObject<ResponseMeta>(endpointResponse.Meta);

            // parse base meta information
            SendActivationLinkResponse parsedResult = ParseBaseMeta(parsedResponseMeta, ref parsedActivationlinkErrorCode);

            // if there was an error in the base meta information 
            if (parsedResult == null)
            {
                // Reached only for a well-formed error meta. Any other ParseBaseMeta result, such
                // as Status true or a missing Error, is returned as it is.
                parsedResult = new SendActivationLinkResponse(activationLinkStatus: ActivationLinkStatus.InvalidAccessToken,
                    activationLinkErrorCode: parsedActivationlinkErrorCode,
                    message: parsedResponseMeta.Error.Message,
                    customerMessage: parsedResponseMeta.Error.CustomerMessage,
                    userEmail: string.Empty,
                    language: string.Empty);
            }

            return parsedResult;
        }

        /// <summary>
        /// Parses the response of <see cref="SendActivationLink(User, AppInformation, CultureInfo, CancellationToken)"/>
        /// if response http code is 429
        /// </summary>
        /// <param name="endpointResponse"> Responsedata as defined in <see cref="RemoteEndpointResponse"/>.</param>
        /// <returns>Result of the request as <see cref="ActivationLinkStatus"/>.
        /// </returns>
        private SendActivationLinkResponse ParseTooManyRequestsMeta(RemoteEndpointResponse endpointResponse)
        {
            ActivationLinkErrorCode parsedActivationlinkErrorCode = ActivationLinkErrorCode.Error;
            if (string.IsNullOrWhiteSpace(endpointResponse.Meta))
                return new SendActivationLinkResponse(activationLinkStatus: ActivationLinkStatus.ServerError,
                    activationLinkErrorCode: ActivationLinkErrorCode.None,
                    message: "Meta-Element was null or empty.",
                    customerMessage: string.Empty,
                    userEmail: string.Empty,
                    language: string.Empty);

            ResponseMeta parsedResponseMeta = JsonConvert.DeserializeObject<ResponseMeta>(endpointResponse.Meta);

            // parse base meta information
            SendActivationLinkResponse parsedResult = ParseBaseMeta(parsedResponseMeta, ref parsedActivationlinkErrorCode);

            // if there was an error in the base meta information 
            if (parsedResult == null)
            {
                // The parsed error code is not carried over; this result always reports None.
                parsedResult = new SendActivationLinkResponse(activationLinkStatus: ActivationLinkStatus.TooManyRequests,
                    activationLinkErrorCode: ActivationLinkErrorCode.None,
                    message: parsedResponseMeta.Error.Message,
                    customerMessage: parsedResponseMeta.Error.CustomerMessage,
                    userEmail: string.Empty,
                    language: string.Empty);
            }

            return parsedResult;
        }

        /// <summary>
        /// Parses the response of <see cref="SendActivationLink(User, AppInformation, CultureInfo, CancellationToken)"/>
        /// if response http code is 400
        /// </summary>
        /// <param name="endpointResponse"> Responsedata as defined in <see cref="RemoteEndpointResponse"/>.</param>
        /// <returns>Result of the request as <see cref="ActivationLinkStatus"/>.
        /// </returns>
        private SendActivationLinkResponse ParseBadRequestMeta(RemoteEndpointResponse endpointResponse)
        {
            ActivationLinkErrorCode parsedActivationlinkErrorCode = ActivationLinkErrorCode.Error;
            if (string.IsNullOrWhiteSpace(endpointResponse.Meta))
                return new SendActivationLinkResponse(activationLinkStatus: ActivationLinkStatus.ServerError,
                    activationLinkErrorCode: ActivationLinkErrorCode.None,
                    message: "Meta-Element was null or empty.",
                    customerMessage: string.Empty,
                    userEmail: string.Empty,
                    language: string.Empty);

            ResponseMeta parsedResponseMeta = JsonConvert.DeserializeObject<ResponseMeta>(endpointResponse.Meta);

            // parse base meta information
            SendActivationLinkResponse parsedResult = ParseBaseMeta(parsedResponseMeta, ref parsedActivationlinkErrorCode);

            // if there was an error in the base meta information 
            if (parsedResult == null)
            {
                if (parsedResponseMeta != null)
                {
                    // Keeps the parsed server code, so callers can tell which field the server
                    // rejected.
                    parsedResult = new SendActivationLinkResponse(activationLinkStatus: ActivationLinkStatus.InvalidInformation,
                        activationLinkErrorCode: parsedActivationlinkErrorCode,
                        message: parsedResponseMeta.Error.Message,
                        customerMessage: parsedResponseMeta.Error.CustomerMessage,
                        userEmail: string.Empty,
                        language: string.Empty);
                }
                else
                {
                    parsedResult = new SendActivationLinkResponse(activationLinkStatus: ActivationLinkStatus.InvalidInformation,
                        activationLinkErrorCode: parsedActivationlinkErrorCode,
                        message: string.Empty,
                        customerMessage: string.Empty,
                        userEmail: string.Empty,
                        language: string.Empty);
                }
            }

            return parsedResult;
        }

        /// <summary>
        /// Parses the base metadata.
        /// </summary>
        /// <param name="responseMeta">Server response as <see cref="ResponseMeta"/>.</param>
        /// <param name="errorCode">Location at which the parsed errorcode should be output, if available.</param>
        /// <returns>Result of the request as <see cref="ActivationLinkStatus"/>.</returns>
        private SendActivationLinkResponse ParseBaseMeta(ResponseMeta responseMeta, ref ActivationLinkErrorCode errorCode)
        {
            // A null return means the meta is a well-formed error: Status false, Error present,
            // and a code no higher than the largest enum member. A non-null return is a finished
            // result that the callers pass on, except on 201, where it is replaced once Status is
            // true.
            if (responseMeta == null)
            {
                return new SendActivationLinkResponse(activationLinkStatus: ActivationLinkStatus.ServerError,
                    activationLinkErrorCode: ActivationLinkErrorCode.None,
                    message: "could not parse meta data.",
                    customerMessage: string.Empty,
                    userEmail: string.Empty,
                    language: string.Empty);
            }

            // Error replies must carry Status false. On the 201 path, this non-null result is what
            // lets parsing continue into the data.
            if (responseMeta.Status)
            {
                return new SendActivationLinkResponse(activationLinkStatus: ActivationLinkStatus.ServerError,
                    activationLinkErrorCode: ActivationLinkErrorCode.None,
                    message: "Status was true, but should be false.",
                    customerMessage: string.Empty,
                    userEmail: string.Empty,
                    language: string.Empty);
            }

            if (responseMeta.Error == null)
            {
                return new SendActivationLinkResponse(activationLinkStatus: ActivationLinkStatus.ServerError,
                    activationLinkErrorCode: ActivationLinkErrorCode.None,
                    message: "Error object was null.",
                    customerMessage: string.Empty,
                    userEmail: string.Empty,
                    language: string.Empty);
            }
            else
            {
                // Computed by reflection on every call. For example, if the highest member were 5,
                // a server code of 6 would be rejected.
                int maxErrorCode = (int)Enum.GetValues(typeof(ActivationLinkErrorCode)).Cast<ActivationLinkErrorCode>().Max();
                // Casting an int to an enum never fails, so an undefined value sits here until the
                // range check. It is also already written back through the ref.
                errorCode = (ActivationLinkErrorCode)responseMeta.Error.Code;
                if ((int)errorCode > maxErrorCode)
                {
                    return new SendActivationLinkResponse(activationLinkStatus: ActivationLinkStatus.InvalidInformation,
                        activationLinkErrorCode: ActivationLinkErrorCode.None,
                        message: "Invalid Code received.",
                        customerMessage: string.Empty,
                        userEmail: string.Empty,
                        language: string.Empty);
                }
            }

            return null;
        }
        #endregion Methods - Private
    }
}
