/*
 * Maps route keys to functions that redirect a service request by one of its parameters.
 * SessionInitializer passes the table to SessionSettings.SetRewriteRules. Each function looks up
 * one parameter and, on a known value, returns a new ServiceRequest for the matching target;
 * otherwise it returns the request it was given.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Rules that rewrite service requests for language, view mode, map style and terrain.
/// </summary>
internal static class RouteRewriteRules
{
    /// <summary>
    /// Built once when the class is first used. Two equal keys would make the initializer's Add
    /// throw, failing the type's initialization.
    /// </summary>
    public static Dictionary<string, Func<ServiceRequest, ServiceRequest>> RewriteRules = new Dictionary<string, Func<ServiceRequest, ServiceRequest>>
    {
        { ApiConstants.LanguageRouteKey,            RewriteLanguage },
        { ApiConstants.LanguageFallbackRouteKey,    RewriteLanguageFallback },
        { ApiConstants.ViewModeRouteKey,            RewriteViewMode },
        { ApiConstants.MapStyleRouteKey,            RewriteMapStyle },
        { ApiConstants.TerrainRouteKey,             RewriteTerrain },
    };

    /// <summary>
    /// Values are compared with ordinal string equality, and the first match wins. A request
    /// without parameters, without the language parameter or with an unknown value is returned
    /// unchanged.
    /// </summary>
    private static ServiceRequest RewriteLanguage(ServiceRequest request)
    {
        // Checking for null first keeps requests that carry no parameters from throwing.
        if (request.GetParameters() != null && request.GetParameters().Contains(ApiConstants.LanguageParameter))
        {
            var value = (string)request.GetParameters()[ApiConstants.LanguageParameter];
            if (value == ApiConstants.PrimaryLanguageValue)
            {
                return new ServiceRequest(ApiConstants.PrimaryLanguageTarget);
            }
            if (value == ApiConstants.SecondaryLanguageValue)
            {
                return new ServiceRequest(ApiConstants.SecondaryLanguageTarget);
            }
            if (value == ApiConstants.RegionalLanguageValue)
            {
                return new ServiceRequest(ApiConstants.RegionalLanguageTarget);
            }
            if (value == ApiConstants.AlternateLanguageValue)
            {
                return new ServiceRequest(ApiConstants.AlternateLanguageTarget);
            }
            if (value == ApiConstants.ExtendedLanguageValue)
            {
                return new ServiceRequest(ApiConstants.ExtendedLanguageTarget);
            }
        }
        return request;
    }

    /// <summary>
    /// Only the regional, alternate and extended values have fallback targets; primary and
    /// secondary fall through unchanged.
    /// </summary>
    private static ServiceRequest RewriteLanguageFallback(ServiceRequest request)
    {
        if (request.GetParameters() != null && request.GetParameters().Contains(ApiConstants.LanguageFallbackParameter))
        {
            var value = (string)request.GetParameters()[ApiConstants.LanguageFallbackParameter];
            if (value == ApiConstants.RegionalLanguageValue)
            {
                return new ServiceRequest(ApiConstants.RegionalFallbackTarget);
            }
            if (value == ApiConstants.AlternateLanguageValue)
            {
                return new ServiceRequest(ApiConstants.AlternateFallbackTarget);
            }
            if (value == ApiConstants.ExtendedLanguageValue)
            {
                return new ServiceRequest(ApiConstants.ExtendedFallbackTarget);
            }
        }
        return request;
    }

    /// <summary>
    /// The two view-mode values lead to separate targets; any other value, or a missing parameter,
    /// keeps the original request.
    /// </summary>
    private static ServiceRequest RewriteViewMode(ServiceRequest request)
    {
        if (request.GetParameters() != null)
        {
            if (request.GetParameters().Contains(ApiConstants.ViewModeParameter) && (string)request.GetParameters()[ApiConstants.ViewModeParameter] == ApiConstants.ViewModeValue)
            {
                return new ServiceRequest(ApiConstants.ViewModeTarget);
            }
            if (request.GetParameters().Contains(ApiConstants.ViewModeParameter) && (string)request.GetParameters()[ApiConstants.ViewModeParameter] == ApiConstants.AlternateViewModeValue)
            {
                return new ServiceRequest(ApiConstants.AlternateViewModeTarget);
            }
        }
        return request;
    }

    /// <summary>
    /// Only the single map-style value is redirected; every other request passes through as given.
    /// </summary>
    private static ServiceRequest RewriteMapStyle(ServiceRequest request)
    {
        if (request.GetParameters() != null && request.GetParameters().Contains(ApiConstants.MapStyleParameter) && (string)request.GetParameters()[ApiConstants.MapStyleParameter] == ApiConstants.MapStyleValue)
        {
            return new ServiceRequest(ApiConstants.MapStyleTarget);
        }
        return request;
    }

    /// <summary>
    /// Same pattern as the map style: one terrain value is redirected, and anything else is
    /// returned as it came.
    /// </summary>
    private static ServiceRequest RewriteTerrain(ServiceRequest request)
    {
        if (request.GetParameters() != null && request.GetParameters().Contains(ApiConstants.TerrainParameter) && (string)request.GetParameters()[ApiConstants.TerrainParameter] == ApiConstants.TerrainValue)
        {
            return new ServiceRequest(ApiConstants.TerrainTarget);
        }
        return request;
    }
}
