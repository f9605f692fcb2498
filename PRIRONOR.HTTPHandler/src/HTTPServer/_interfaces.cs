using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Threading.Tasks;

namespace PRIRONOR.HTTPServer {
    /// <summary>
    /// Represents a class that is used by classes implementing IHttpRequestContext
    /// in order to store data about a request.
    /// </summary>
    public interface IHttpAsyncHostHandlerContext {
        /// <summary>
        /// Gets a reference to the IHttpAsyncHost that made the initial request.
        /// </summary>
        IHttpAsyncHost Host { get; }
        /// <summary>
        /// Gets a reference to a IHttpAsyncHandler used to proecess the request.
        /// </summary>
        IHttpAsyncHandler Handler { get; }
    }
    /// <summary>
    /// Represents a class that interacts with a HttpListener in order to route
    /// http reqeusts to the appropriate IHttpAsyncHandler.
    /// </summary>
    public interface IHttpAsyncHost {
        /// <summary>
        /// Returns a list of the URI prefixes supported by the host.  Prefixes look like http://localhost:9000/.  The host name should be localhost 
        /// or an IP address. Using a fully qualified host name requires Elevated Permissions.
        /// </summary>
        List<string> Prefixes { get; }
        /// <summary>
        /// Starts listening for requests at the URI prefixes sepecified and does not return
        /// until a shut-down request is receive at a valid URI prefix.
        /// </summary>
        /// <param name="uriPrefixes">URI prefixes to listen to.  If no Uri preixes are specified method falls back to the URI prefixes from the class constructor</param>
        void Run(params string[] uriPrefixes);
    }

    /// <summary>
    /// Provides access to the IHttpAsyncHost being processed and the class capable
    /// implementing IHttpAsyncHandler capable of processing the request.
    /// HTTP Handlers that need to support more specific IHttpRequestContext should create
    /// a new managed class implementing IHttpRequestContext and IHttpAsyncHandler.
    /// </summary>
    public interface IHttpRequestContext {
        /// <summary>
        /// Gets a reference to a IHttpAsyncHostHandlerContext associated with the request
        /// </summary>
        IHttpAsyncHostHandlerContext HostContext { get; }
        /// <summary>
        /// Gets an HttpListenerRequest Object that contains data about the HTTP request.
        /// </summary>
        HttpListenerRequest Request { get; }
        /// <summary>
        /// Gets an IPrincipal object that specifies the user and its role.
        /// </summary>
        IPrincipal User { get; }
    }

    /// <summary>
    /// Provides access to HttpListener Response properties and a Output stream for adding
    /// to the Response.  
    /// </summary>
    /// <remarks>
    /// IHttpRequestResponseContext is a extension of the IHttpRequestContext interface that
    /// provides convenience around modifying the Response properties of a HttpListener.
    /// </remarks>
    public interface IHttpRequestResponseContext {
        /// <summary>
        /// Gets a reference to a IHttpAsyncHostHandlerContext associated with the request
        /// </summary>
        IHttpAsyncHostHandlerContext HostContext { get; }
        /// <summary>
        /// Gets an HttpListenerRequest Object that contains data about the HTTP request.
        /// </summary>
        HttpListenerRequest Request { get; }
        /// <summary>
        /// Gets an IPrincipal object that specifies the user and its role.
        /// </summary>
        IPrincipal User { get; }
        /// <summary>
        /// Gets the HttpListenerResponse used for returning data for the request.
        /// </summary>
        HttpListenerResponse Response { get; } 
        /// <summary>
        /// Gets a stream to be used in cunjuction with the HttpListenerResponse for return streamed/large amounts of return data.
        /// </summary>
        Stream OutputStream { get; }
    }

    /// <summary>
    /// Defines a class to initialize an object that implements IConfigurationTrait.
    /// </summary>
    /// <remarks>
    /// Classes implementing IConfigurationTrait can be used by the IHttpAsyncHost to provide
    /// a standard way to apply configurations.
    /// </remarks>
    public interface IConfigurationTrait {
        /// <summary>
        /// Initializes the configuration of an object that implements IConfigurationTrait.
        /// </summary>
        /// <param name="hostContext">The IHttpAsyncHostHandlerContext made available to the ConfigurationTrait</param>
        /// <param name="configValues">ConfigurationDictionary containing a series of strings that can be used by the implementing command</param>
        /// <returns>True if configuration was successful and the handler may be made live, false if the handler can not be started</returns>
        Task<bool> Configure(IHttpAsyncHostHandlerContext hostContext, ConfigurationDictionary configValues);
    }

    /// <summary>
    /// Defines a class to initialize an object that implements IInitializationTrait.
    /// </summary>
    /// <remarks>
    /// Classes implementing IInitializationTrait can be used by the IHttpAsyncHost to provide
    /// a standard way to initialize indivdual IHttpAsyncHandlers after all configurations (if any)
    /// have been run.
    /// </remarks>
    public interface IInitializationTrait {
        /// <summary>
        /// Initialize an object that implements IInitializationTrait
        /// </summary>
        /// <param name="context">The IHttpAsyncHostHandlerContext made available to the InitializationTrait</param>
        /// <returns>True if the startup was successful and the handler may be made live, false if the handler can not be started</returns>
        Task<bool> Initialize(IHttpAsyncHostHandlerContext context);
    }

    /// <summary>
    /// Defines a class that manages the execution of the IHttpResponseAction.
    /// </summary>
    /// <remarks>
    /// Classes implementing IHttpAsyncHandler are responsible for taking the context
    /// referenced by the IHttpRequestContext, processing the request, and returning
    /// an IHttpResponseAction that can used by the host to process the result
    /// captured in the IHttpRequestContext.
    /// </remarks>
    public interface IHttpAsyncHandler {
        /// <summary>
        /// Causes the class implemeting IHttpAsyncHandler to process the request captubed
        /// in the context represented by the specified IHttpRequestContext.
        /// </summary>
        /// <param name="state">IHttpRequestContext containing the infomration used by the class to process the request.</param>
        /// <returns>IHttpResponseAction containing any action sepecified by the class and any resulting exceptions</returns>
        Task<IHttpResponseAction> Execute(IHttpRequestContext state);
    }

    /// <summary>
    /// Represents a action that can be taken against the data captured in an IHttpRequestResponseContext.
    /// </summary>
    /// <remarks>
    /// IHttpResponseAction is used to defer processing of the IHttpRequestContext comming into
    /// the IHttpAsyncHost for handling the repsonse to the request.
    /// </remarks>
    public interface IHttpResponseAction {
        /// <summary>
        /// Begins processing the response
        /// </summary>
        /// <param name="context">IHttpRequestResponseContext describing the result of the http request</param>
        /// <returns>A Task representing the asynchronous operation</returns>
        Task Execute(IHttpRequestResponseContext context);
    }
}
