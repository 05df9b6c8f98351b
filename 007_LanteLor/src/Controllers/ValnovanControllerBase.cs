/*
 * Base for controllers that run handlers written against listener-style request and response
 * interfaces inside ASP.NET. Each action wraps the ASP.NET request in an adapter and loads its
 * body. It then enforces every route option from the subclass, runs the handler against a fresh
 * adapter response, and copies status, headers and body back to the real Response. An
 * HttpListenerException raised during enforcement or handling becomes a response whose status is
 * its error code. Subclasses supply the logger and the route options.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using LanteLor.Models;
using ObmeLia.Communication.Handlers;
using ObmeLia.Communication.RouteOptions;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Certificates;
using Microsoft.AspNetCore.Mvc;

namespace LanteLor.Controllers;

public abstract class ValnovanControllerBase : ControllerBase
{
    private readonly IConnectionService _connectionService;
    private readonly IProcessService _processService;
    private readonly IProcessInfoService _processInfoService;
    private readonly IAuthenticodeCertificateService _authenticodeCertificateService;
    
    protected abstract ILog Logger { get; }
    protected abstract IEnumerable<RouteOption> HandlerRouteOptions { get; }

    public ValnovanControllerBase(
        IConnectionService connectionService,
        IProcessService processService,
        IProcessInfoService processInfoService,
        IAuthenticodeCertificateService authenticodeCertificateService = null)
    {
        _connectionService = connectionService;
        _processService = processService;
        _processInfoService = processInfoService;
        _authenticodeCertificateService = authenticodeCertificateService;
    }

    /// <summary>
    /// Every derived controller answers OPTIONS with 204 and no body, but only after the
    /// route-option enforcement in PerformRequest passes.
    /// </summary>
    [HttpOptions]
    public async Task Options()
    {
        await PerformRequest((IHttpListenerRequest _, IHttpListenerResponse response) =>
        {
            response.StatusCode = 204;
            return Task.CompletedTask;
        });
    }

    protected async Task PerformGet(IGetHandler handler)
    {
        await PerformRequest(async (request, response) =>
        {
            await handler.Get(request, response);
        });
    }
    
    protected async Task PerformPost(IPostHandler handler)
    {
        await PerformRequest(async (request, response) =>
        {
            await handler.Post(request, response);
        });
    }

    /// <summary>
    /// Shared pipeline for all actions. The body is loaded before the try block, so an
    /// HttpListenerException thrown while loading it is not turned into a status response.
    /// Exceptions of any other type propagate out of the action.
    /// </summary>
    private async Task PerformRequest(Func<IHttpListenerRequest, IHttpListenerResponse, Task> handle)
    {
        var request = new AspRequestAdapter(Request);
        await request.LoadBody();
        var response = new AspResponseAdapter();
        try
        {
            // Enforcements run one after another in the order the options are listed. Any one of
            // them can stop the request by throwing HttpListenerException, which skips the
            // handler.
            foreach (var handlerRouteOption in HandlerRouteOptions)
            {
                await handlerRouteOption
                    .Enforcement(
                        _authenticodeCertificateService,
                        _connectionService,
                        _processInfoService,
                        _processService
                    )
                    .Enforce(request, response);
            }
            
            // SetResponse runs only after the handler completes, so the real Response is written
            // only once on either path.
            await handle(request, response);
            SetResponse(response);
        }
        catch (HttpListenerException ex)
        {
            // Logs the failing URL and message, then reuses ErrorCode as the HTTP status. For
            // example, an ErrorCode of 403 yields a 403 response with whatever headers and body
            // the adapter held when the exception was thrown.
            Logger.Error($"Invalid request, responding with {ex.ErrorCode} [{request.Url}]");
            Logger.Error($"Exception: {ex.Message}");
            response.StatusCode = ex.ErrorCode;
            SetResponse(response);
        }
    }

    /// <summary>
    /// Copies the adapter's status and headers, overwriting any header already present on Response.
    /// Content type and body are copied only when a body exists.
    /// </summary>
    private void SetResponse(AspResponseAdapter response)
    {
        Response.StatusCode = response.StatusCode;
        foreach (var key in response.Headers.Keys)
        {
            var headerName = (string)key;
            if (Response.Headers.ContainsKey(headerName))
            {
                Response.Headers[headerName] = response.Headers[headerName];
                continue;
            }
 
            Response.Headers.Add(headerName,response.Headers[headerName]);
        }

        // Content length is set from the byte array before writing. An empty array gives a length
        // of 0 but still sets ContentType.
        if (response.Body != null)
        {
            Response.ContentType = response.ContentType;
            Response.ContentLength = response.Body.Length;
            Response.Body.Write(response.Body, 0, response.Body.Length);
        }
        else
        {
            // With no body, the length is set explicitly to 0 and ContentType is left unset.
            Response.ContentLength = 0;
        }
    }
}
