/*
 * Loads the signed-in user's retailer from the sales API and turns the response into one of five
 * retailer entity subtypes, chosen by the response's sales collection type. SetRetailerInfo sets
 * the access token, fetches through the retry wrapper, maps the collection-type text to an enum
 * and runs the factory registered for that value. The result goes into a static field, so every
 * instance reads the same RetailerInfo until ClearRetailerInfo runs or the next load succeeds.
 * Each factory checks its required fields and throws when any are missing.
 */
using Cydarex.Constants;
using Cydarex.Enums;
using Cydarex.Models.Entities;
using Cydarex.Services;
using Cydarex.Webservice;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Cydarex.Managers
{
    public class RetailerInfoManager : IRetailerInfoManager
    {
        private readonly IAuthenticationManager _authenticationManager;
        private readonly ISalesDataApiWebservice _salesDataApiWebservice;
        private readonly IPollyService _pollyService;
        private readonly IUserInfoManager _userInfoManager;
        /// <summary>
        /// Static, so the loaded retailer is shared by all instances of the manager rather than
        /// kept per instance.
        /// </summary>
        private static RetailerEntity _retailerInfo;
        /// <summary>
        /// Compared case-insensitively against each response's centre GUID in IsCentreCMK.
        /// </summary>
        private static string CMK_CENTRE_GUID_STRING = "81FF572B-6D58-4DD2-8EA7-00BBDB43333D";

        /// <summary>
        /// Holds a factory for each of the five values MapApiCollectionTypeToEnum can return, so
        /// the First lookup in SetRetailerInfo always finds an entry.
        /// </summary>
        private Dictionary<SaleCollectionType, Func<Sales.Api.Client._generated.RetailerInformationResponse, RetailerEntity>> _enumRetailerFuncMap =
            new Dictionary<SaleCollectionType, Func<Sales.Api.Client._generated.RetailerInformationResponse, RetailerEntity>>()
            {
                { SaleCollectionType.DailyInput, GetDailySalesRetailer },
                { SaleCollectionType.MonthlyInput, GetTurnovelSalesRetailer },
                { SaleCollectionType.WeeklyInput, GetWeeklySalesRetailer },
                { SaleCollectionType.NonParticipant, GetNonParticipantRetailer },
                { SaleCollectionType.TempNonDaily, GetTemporaryNonDailyRetailer}
            };

        #region Constructor

        public RetailerInfoManager(IPollyService pollyService, IUserInfoManager userInfoManager, IAuthenticationManager authenticationManager, ISalesDataApiWebservice salesDataApiWebservice)
        {
            _authenticationManager = authenticationManager;
            _salesDataApiWebservice = salesDataApiWebservice;
            _pollyService = pollyService;
            _userInfoManager = userInfoManager;
        }

        #endregion


        #region Properties

        public RetailerEntity RetailerInfo { get => _retailerInfo; }

        #endregion

        #region Methods

        public void ClearRetailerInfo()
        {
            _retailerInfo = null;
        }

        /// <summary>
        /// Matches the API text case-insensitively by lowering both sides. Any text not in the
        /// table falls back to TempNonDaily rather than failing. Example: "DAILY SALES" becomes
        /// "daily sales" and maps to DailyInput. The argument must be non-null because ToLower is
        /// called on it.
        /// </summary>
        private SaleCollectionType MapApiCollectionTypeToEnum(string collectionTypeString)
        {
            var mapper = new Dictionary<string, SaleCollectionType>() {
                { "Daily Sales".ToLower(), SaleCollectionType.DailyInput },
                { "Turnover - Week".ToLower(), SaleCollectionType.WeeklyInput },
                { "Turnover - Calendar Month".ToLower(), SaleCollectionType.MonthlyInput },
                { "Non-Participatory".ToLower(), SaleCollectionType.NonParticipant }
            };

            var isMapped = mapper.Keys.Contains(collectionTypeString.ToLower());
            var key = collectionTypeString.ToLower();

            return isMapped ? mapper[key] : SaleCollectionType.TempNonDaily;
        }

        /// <summary>
        /// The token is set before the request. RetailerGuid from the user info must be a valid
        /// GUID string, or the Guid constructor throws before any call is made. If the chosen
        /// factory throws on incomplete data, _retailerInfo keeps its previous value because the
        /// assignment never runs.
        /// </summary>
        public async Task SetRetailerInfo()
        {
            var userInfo = _userInfoManager.UserInfo;
            await _authenticationManager.SetAccessToken(false);
            var response = await _pollyService.WaitAndRetry(() => _salesDataApiWebservice.GetRetailerInfo(new Guid(userInfo.RetailerGuid)));

            var enumCollectionType = MapApiCollectionTypeToEnum(response.SalesCollectionType);
            var mapper = _enumRetailerFuncMap.First(m => m.Key == enumCollectionType);
            var delegateFunc = mapper.Value;
            _retailerInfo = delegateFunc?.Invoke(response);
        }

        /// <summary>
        /// Takes the text between the first bracket pair as the culture name. Example: "English
        /// [en-GB]" splits into "English ", "en-GB" and "", giving en-GB. The input needs at least
        /// one bracket, or there is no second piece to index. The name must also be one CultureInfo
        /// recognises.
        /// </summary>
        private static CultureInfo GetCultureInfo(string apiRetailerCulture)
        {
            var culturename = apiRetailerCulture.Split(new[] { '[', ']' })[1];
            return new CultureInfo(culturename);
        }

        /// <summary>
        /// Daily and weekly retailers also need WeekStart to parse as a DayOfWeek. Enum.TryParse
        /// accepts exact names such as "Monday" as well as numeric text, and once the check passes
        /// the same string is parsed again for FirstDayOfWeek.
        /// </summary>
        private static DailySalesRetailerEntity GetDailySalesRetailer(Sales.Api.Client._generated.RetailerInformationResponse apiResponse)
        {
            if (apiResponse is null ||
                string.IsNullOrEmpty(apiResponse.RetailerName) ||
                apiResponse.RetailerGUID is null ||
                string.IsNullOrEmpty(apiResponse.UiCulture) ||
                !Enum.TryParse(typeof(DayOfWeek), apiResponse.WeekStart, out _))
            {
                throw new Exception(ErrorMessageConstants.MessageIncompleteRetailerInfo);
            }

            return new DailySalesRetailerEntity()
            {
                RetailerId = apiResponse.RetailerID,
                RetailerName = apiResponse.RetailerName,
                CentreName = apiResponse.CentreName,
                CentreGuid = apiResponse.CentreGUID,
                RetailerGuid = apiResponse.RetailerGUID,
                CultureInfo = GetCultureInfo(apiResponse.UiCulture),
                FirstDayOfWeek = Enum.Parse<DayOfWeek>(apiResponse.WeekStart),
                IsCurrentlyParticipating = apiResponse.IsCurrentlyParticipating,
                IsCentreCMK = IsCentreCMK(apiResponse.CentreGUID.ToString())
            };
        }


        /// <summary>
        /// Requires a response, a retailer name, a retailer GUID and a culture string; no week
        /// start is read for this type.
        /// </summary>
        private static TemporaryNonDailyRetailerEntity GetTemporaryNonDailyRetailer(Sales.Api.Client._generated.RetailerInformationResponse apiResponse)
        {
            if (apiResponse is null ||
                string.IsNullOrEmpty(apiResponse.RetailerName) ||
                apiResponse.RetailerGUID is null ||
                string.IsNullOrEmpty(apiResponse.UiCulture))
            {
                throw new Exception(ErrorMessageConstants.MessageIncompleteRetailerInfo);
            }

            return new TemporaryNonDailyRetailerEntity()
            {
                RetailerId = apiResponse.RetailerID,
                RetailerName = apiResponse.RetailerName,
                CentreName = apiResponse.CentreName,
                CentreGuid = apiResponse.CentreGUID,
                RetailerGuid = apiResponse.RetailerGUID,
                CultureInfo = GetCultureInfo(apiResponse.UiCulture),
                IsCurrentlyParticipating = apiResponse.IsCurrentlyParticipating,
                IsCentreCMK = IsCentreCMK(apiResponse.CentreGUID.ToString())
            };
        }


        /// <summary>
        /// Registered for NonParticipant; IsCurrentlyParticipating is still copied from the
        /// response rather than set to false.
        /// </summary>
        private static NonParticipatoryRetailerEntity GetNonParticipantRetailer(Sales.Api.Client._generated.RetailerInformationResponse apiResponse)
        {
            if (apiResponse is null ||
                string.IsNullOrEmpty(apiResponse.RetailerName) ||
                apiResponse.RetailerGUID is null ||
                string.IsNullOrEmpty(apiResponse.UiCulture))
            {
                throw new Exception(ErrorMessageConstants.MessageIncompleteRetailerInfo);
            }

            return new NonParticipatoryRetailerEntity()
            {
                RetailerId = apiResponse.RetailerID,
                RetailerName = apiResponse.RetailerName,
                CentreName = apiResponse.CentreName,
                CentreGuid = apiResponse.CentreGUID,
                RetailerGuid = apiResponse.RetailerGUID,
                CultureInfo = GetCultureInfo(apiResponse.UiCulture),
                IsCurrentlyParticipating = apiResponse.IsCurrentlyParticipating,
                IsCentreCMK = IsCentreCMK(apiResponse.CentreGUID.ToString())
            };
        }


        /// <summary>
        /// Applies the same checks as the daily factory, including the WeekStart parse, but builds
        /// a weekly entity.
        /// </summary>
        private static WeeklySalesRetailerEntity GetWeeklySalesRetailer(Sales.Api.Client._generated.RetailerInformationResponse apiResponse)
        {
            if (apiResponse is null ||
                string.IsNullOrEmpty(apiResponse.RetailerName) ||
                apiResponse.RetailerGUID is null ||
                string.IsNullOrEmpty(apiResponse.UiCulture) ||
                !Enum.TryParse(typeof(DayOfWeek), apiResponse.WeekStart, out _))
            {
                throw new Exception(ErrorMessageConstants.MessageIncompleteRetailerInfo);
            }

            return new WeeklySalesRetailerEntity()
            {
                RetailerId = apiResponse.RetailerID,
                RetailerName = apiResponse.RetailerName,
                CentreName = apiResponse.CentreName,
                CentreGuid = apiResponse.CentreGUID,
                RetailerGuid = apiResponse.RetailerGUID,
                CultureInfo = GetCultureInfo(apiResponse.UiCulture),
                FirstDayOfWeek = Enum.Parse<DayOfWeek>(apiResponse.WeekStart),
                IsCurrentlyParticipating = apiResponse.IsCurrentlyParticipating,
                IsCentreCMK = IsCentreCMK(apiResponse.CentreGUID.ToString())
            };
        }


        /// <summary>
        /// Registered for MonthlyInput; this turnover entity has no first day of week, so WeekStart
        /// is neither checked nor read.
        /// </summary>
        private static TurnoverRetailerEntity GetTurnovelSalesRetailer(Sales.Api.Client._generated.RetailerInformationResponse apiResponse)
        {
            if (apiResponse is null ||
                string.IsNullOrEmpty(apiResponse.RetailerName) ||
                apiResponse.RetailerGUID is null ||
                string.IsNullOrEmpty(apiResponse.UiCulture))
            {
                throw new Exception(ErrorMessageConstants.MessageIncompleteRetailerInfo);
            }

            return new TurnoverRetailerEntity()
            {
                RetailerId = apiResponse.RetailerID,
                RetailerName = apiResponse.RetailerName,
                CentreName = apiResponse.CentreName,
                CentreGuid = apiResponse.CentreGUID,
                RetailerGuid = apiResponse.RetailerGUID,
                CultureInfo = GetCultureInfo(apiResponse.UiCulture),
                IsCurrentlyParticipating = apiResponse.IsCurrentlyParticipating,
                IsCentreCMK = IsCentreCMK(apiResponse.CentreGUID.ToString())
            };
        }

        /// <summary>
        /// Both sides are lowercased, so the uppercase constant equals a lowercase GUID string.
        /// </summary>
        private static bool IsCentreCMK(string centreGuidString)
        {
            return centreGuidString.ToLower() == CMK_CENTRE_GUID_STRING.ToLower();
        }
        #endregion
    }
}
