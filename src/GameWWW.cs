/*
 * Runs an HTTP listener on `port` and provides helpers for outgoing requests through Unity's
 * `WWW`. The listener loop runs on a thread-pool thread with one `BeginGetContext` pending at a
 * time. Each request body is read and passed to the static `MsgRecieved` delegate off the Unity
 * main thread. `Start` starts the listener and fetches the public IP with a GET into `PublicIP`.
 * Every send helper runs `HandleWWW` as a coroutine on the singleton and returns the `WWW` object
 * at once, calling the optional callback when the request finishes.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.IO;

using System.Collections;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Networking;
using BarebonesLogger;

public class GameWWW : MonoBehaviour
{
    private static GameWWW inst;

    /// <summary>
    /// Gets the decoded body and the context. The handler must answer the request itself, because
    /// `ListenerCallback` closes the response only for requests with no body.
    /// </summary>
    public delegate void MessageRecieved(string msg,HttpListenerContext context);
    public class HttpRequestHandler
    {
        private int requestCounter;
        /// <summary>
        /// A manual-reset event, so once set it stays set and stops the loop.
        /// </summary>
        private ManualResetEvent stopEvent = new ManualResetEvent(false);

        public HttpRequestHandler() { }

        public void ListenAsynchronously(IEnumerable<string> prefixes)
        {
            print("Server: HTTP Listener Started");

            HttpListener listener = new HttpListener();
            foreach (string prefix in prefixes)
            {
                listener.Prefixes.Add(prefix);
            }

            listener.Start();

            var state = new HttpListenerCallbackState(listener);
            ThreadPool.QueueUserWorkItem(Listen, state);
        }

        public void StopListening()
        {
            stopEvent.Set();
        }

        void Listen(object state)
        {
            var callbackState = (HttpListenerCallbackState)state;
            // Issues one `BeginGetContext`, then blocks until either the callback signals the
            // auto-reset event, which leads to the next accept, or `StopListening` sets the stop
            // event.
            while (callbackState.Listener.IsListening)
            {
                callbackState.Listener.BeginGetContext(ListenerCallback, callbackState);

                int index = WaitHandle.WaitAny(new WaitHandle[]
                                                       {
                                                          callbackState.ListenForNextRequest,
                                                          stopEvent
                                                       });

                // Index 1 is `stopEvent`, the second handle in the array.
                if (index == 1)
                {
                    callbackState.Listener.Stop();
                    print("Server: HTTP Listener Stopped");
                    break;
                }
            }
        }

        void ListenerCallback(IAsyncResult ar)
        {
            var callbackState = (HttpListenerCallbackState)ar.AsyncState;
            HttpListenerContext context = null;
            // `Interlocked` is used because callbacks can run on different threads at once.
            var requestNumber = Interlocked.Increment(ref requestCounter);
            try
            {
                context = callbackState.Listener.EndGetContext(ar);
            }
            catch (Exception)
            {
                return; //Ignore any errors
            }
            finally
            {
                // Signalled in `finally` so the `Listen` loop accepts the next request even after
                // `EndGetContext` fails.
                callbackState.ListenForNextRequest.Set();
            }

            if (context == null)
            {
                return;
            }
            else
            {
                HttpListenerRequest request = context.Request;
                if (request.HasEntityBody)
                {
                    using (var reader = new StreamReader(request.InputStream,
                        request.ContentEncoding))
                    {
                        // `MsgRecieved` must have a handler before any request with a body
                        // arrives. It is called on the listener's worker thread.
                        var msg = reader.ReadToEnd();
                        UnityEngine.Debug.LogError("Message recieved " + msg.Length + " bytes");
                        
                        //process the message here
                        MsgRecieved(msg, context);
                    }
                }
                else
                {
                    // Nothing to process: the request is answered at once.
                    context.Response.Close();
                }
            }
        }
    }

    /// <summary>
    /// Pairs the listener with the auto-reset event that `ListenerCallback` sets to let `Listen`
    /// accept again.
    /// </summary>
    public class HttpListenerCallbackState
    {
        private readonly HttpListener _listener;
        private readonly AutoResetEvent _listenForNextRequest;

        public HttpListenerCallbackState(HttpListener listener)
        {
            if (listener == null)
            {
                throw new ArgumentNullException("listener");
            }

            _listener = listener;
            _listenForNextRequest = new AutoResetEvent(false);
        }

        public HttpListener Listener { get { return _listener; } }
        public AutoResetEvent ListenForNextRequest { get { return _listenForNextRequest; } }
    }

    public static string PublicIP;
    public static float GlobalTimeOut = 30;
    public int port = 49199;
    public string publicIPAddress = "https://api.ipify.org";

    // HTTP POST
    public static GameWWW.MessageRecieved MsgRecieved;

    HttpRequestHandler server = new HttpRequestHandler();

    public static GameWWW instance { get { return inst; } }

    void Awake()
    {
        inst = this;  
    }

    void Start()
    {
        // The `*` host matches any host name on the port, 49199 by default.
        string[] prefixes = new string[]{ string.Format("http://*:{0}/", port)};
        server.ListenAsynchronously(prefixes);

        WWW www = new WWW(string.Empty);

        // The lambda captures the local `www`, so when the callback runs it reads the text of the
        // request `OpenURL` returned, not the empty placeholder.
        www = OpenURL(publicIPAddress, delegate
        {
            PublicIP = www.text;
            print("Public IP: " + PublicIP);
            
        });
    }

    /// <summary>
    /// Waits until the request finishes, then runs the callback on the main thread whether or not
    /// the request failed.
    /// </summary>
    IEnumerator HandleWWW(WWW www, System.Action callback)
    {
        yield return www;
        if (callback != null)
            callback();
    }

    //used to send POST forms for server-based requests like signin or signup
    public static WWW FormSend(WWWForm form,string _dest = "127.0.0.1",int _port = 49199, System.Action callback = null)
    {
        WWW www = new WWW(string.Format("http://"+_dest+":{0}/", _port), form);
        instance.StartCoroutine(instance.HandleWWW(www, callback));
        // Run just after the request starts, this check sees only an error already set at that
        // moment. A later failure shows only through the returned object or in the callback.
        if (!string.IsNullOrEmpty(www.error))
        {
            print("WWW error: " + www.error);
        }
        return www;     
    }

    //used for in-game communications like slotaction, chat etc
    public static WWW MsgSend(string _msg,string _dest = "127.0.0.1", int _port = 49199, System.Action callback = null)
    {
        var data = System.Text.Encoding.UTF8.GetBytes(_msg);
        WWW www = new WWW(string.Format("http://"+_dest+":{0}/", _port), data);
        instance.StartCoroutine(instance.HandleWWW(www, callback));
        if (!string.IsNullOrEmpty(www.error))
        {
            print("WWW error: " + www.error);
        }
        return www;    
    }

    //used to send POST notifications via URL rather than localhost
    public static WWW MsgSendURL(string _msg, string _dest = "http://google.com", System.Action callback = null)
    {
        var data = System.Text.Encoding.UTF8.GetBytes(_msg);
        // `_dest` is used as the full URL, so it must include the scheme.
        WWW www = new WWW(string.Format(_dest), data);
        instance.StartCoroutine(instance.HandleWWW(www, callback));
        if (!string.IsNullOrEmpty(www.error))
        {
            print("WWW error: " + www.error);
        }
        return www;
    }

    //used to send POST notifications via URL rather than localhost
    public static WWW FormSendURL(WWWForm form, string _dest = "127.0.0.1", System.Action callback = null)
    {
        // `_dest` is the full target URL, and the form makes this a POST.
        WWW www = new WWW(_dest, form);
        
        instance.StartCoroutine(instance.HandleWWW(www, callback));
        if (!string.IsNullOrEmpty(www.error))
        {
            print("WWW error: " + www.error);
        }
        return www;
    }

    //used to open a URL with a GET request
    public static WWW OpenURL(string _dest = "127.0.0.1", System.Action callback = null)
    {
        // A `WWW` built without a body sends a GET.
        WWW www = new WWW(_dest);
        
        instance.StartCoroutine(instance.HandleWWW(www, callback));
        if (!string.IsNullOrEmpty(www.error))
        {
            print("WWW error: " + www.error);
        }
        return www;
    }

    //used to send GET notifications 

    public static WWW Open(string _dest = "127.0.0.1", int _port = 49199, System.Action callback = null)
    {
        WWW www = new WWW(string.Format(_dest+":{0}/", _port));
        
        instance.StartCoroutine(instance.HandleWWW(www, callback));
        if (!string.IsNullOrEmpty(www.error))
        {
            print("WWW error: " + www.error);
        }
        return www;
    }
}
