/*
 * Sends analytics events through static methods. Each method builds a dictionary of named
 * parameters and passes it with a fixed event name to Analytics.ReportEvent. Enum and number
 * arguments become lowercase strings, so enum values arrive as lowercased member names, except the
 * rate result. The three video ad events share one parameter set, including a connection flag read
 * from Unity's internet reachability at the moment of the call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Service
{
    public class Metrica : MonoBehaviour
    {
        public static void StartLevelEvent(int _levelNumber, GameMode _gameMode)
        {

            // Both values are strings, and lowering leaves the level number's digits unchanged.
            Dictionary<string, object> levelStart = new()
            {
                { "level_number",_levelNumber.ToString().ToLower()},
                { "game_mode", _gameMode.ToString().ToLower() },
            };
            Analytics.ReportEvent("level_start", levelStart);
        }

        public static void EndLevelEvent(int _levelNumber, int _time, string _result, GameMode _gameMode)
        {
            // time is sent as the given integer in string form, and result is the caller's text
            // lowered.
            Dictionary<string, object> levelEnd = new()
            {
                { "level_number", _levelNumber.ToString().ToLower() },
                { "result", _result.ToLower() },
                { "time", _time.ToString().ToLower() },
                { "game_mode", _gameMode.ToString().ToLower() },
            };
            Analytics.ReportEvent("level_end", levelEnd);
        }

        public static void VideoAdsAvailableEvent(ADSType _aDSType, PlacementType _placementType, ADSResult _aDSResult)
        {
            // connection is a bool, not a string: it is true for any reachability other than
            // NotReachable, whether through a carrier or a local network.
            Dictionary<string, object> videoAdsAvailable = new()
            {
                { "ad_type", _aDSType.ToString().ToLower() },
                { "placement", _placementType.ToString().ToLower() },
                { "result", _aDSResult.ToString().ToLower() },
                { "connection", Application.internetReachability != NetworkReachability.NotReachable },
            };
            Analytics.ReportEvent("video_ads_available", videoAdsAvailable);
        }

        public static void VideoAdsStartedEvent(ADSType _aDSType, PlacementType _placementType, ADSResult _aDSResult)
        {
            Dictionary<string, object> videoAdsStarted = new()
            {
                { "ad_type", _aDSType.ToString().ToLower() },
                { "placement", _placementType.ToString().ToLower() },
                { "result", _aDSResult.ToString().ToLower() },
                { "connection", Application.internetReachability != NetworkReachability.NotReachable },
            };
            Analytics.ReportEvent("video_ads_started", videoAdsStarted);
        }

        //ADS_WATCH
        public static void VideoAdsWatchEvent(ADSType _aDSType, PlacementType _placementType, ADSResult _aDSResult)
        {
            // Same parameters as the available and started events; only the event name differs.
            Dictionary<string, object> videoAdsWatch = new()
            {
                { "ad_type", _aDSType.ToString().ToLower() },
                { "placement", _placementType.ToString().ToLower() },
                { "result", _aDSResult.ToString().ToLower() },
                { "connection", Application.internetReachability != NetworkReachability.NotReachable },
            };
            Analytics.ReportEvent("video_ads_watch", videoAdsWatch);
        }

        //APP_PURCHASE
        public static void AppPurchaseEvent(float _price, string _currency, string _product = "")
        {
            // inapp_type is fixed to disable_ads whatever product is passed; price is turned into
            // text with the current culture's number format.
            Dictionary<string, object> appPurchase = new()
            {
                { "inapp_id", _product.ToLower() },
                { "currency", _currency.ToLower() },
                { "price", _price.ToString().ToLower() },
                { "inapp_type", "disable_ads" },    
            };
            Analytics.ReportEvent("app_purchase", appPurchase);
        }

        //Rate
        public static void RateUsEvent(RateUsReason _rateUsReason, RateUsResult _rateResult)
        {
            // rate_result casts the enum to int first, so each member is sent as its number rather
            // than its name.
            Dictionary<string, object> rateEvent = new()
            {
                { "show_reason", _rateUsReason.ToString().ToLower() },
                { "rate_result", ((int)_rateResult).ToString().ToLower() },
            };
            Analytics.ReportEvent("rate_us", rateEvent);
        }
    }
}
