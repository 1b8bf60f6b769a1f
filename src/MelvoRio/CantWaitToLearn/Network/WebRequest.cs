/*
 * Wraps a BestHTTP request and, once it is sent, sorts the outcome into one of three result states
 * for callers to branch on.
 */
using System;
using System.Net.Sockets;
using BestHTTP;
using Cysharp.Threading.Tasks;

namespace MelvoRio.CantWaitToLearn.Network
{
  public class WebRequest
  {
    public enum ResultStateType
    {
      None = 0,
      Success = 1,
      NetworkIssue = 2,
      ErrorResponse = 3,
    }

    public HTTPRequest Request { get; }
    public ResultStateType ResultState { get; private set; } = ResultStateType.None;
    public bool IsSuccess => ResultState == ResultStateType.Success;

    public HTTPResponse Response => Request.Response;

    public HTTPRequestStates RequestState => Request.State;
    public Exception RequestException => Request.Exception;
    /// <summary>
    /// Zero when no response arrived, for example after a timeout or a socket error.
    /// </summary>
    public int ResultStatusCode => Response?.StatusCode ?? 0;

    public WebRequest(Uri uri, HTTPMethods method)
    {
      this.Request = new HTTPRequest(uri, method);
    }

    public async UniTask<ResultStateType> Send()
    {
      await Request.Send();

      // Success needs a finished request with a successful response, so a finished request
      // returning, for example, 404 falls through to ErrorResponse. Timeouts and socket or IO
      // exceptions count as network issues. Anything else, including an aborted request, is
      // treated as an error response.
      if (Request.State == HTTPRequestStates.Finished &&
          Request.Response != null &&
          Request.Response.IsSuccess)
      {
        this.ResultState = ResultStateType.Success;
      }
      else if (Request.State == HTTPRequestStates.ConnectionTimedOut ||
          Request.Exception is SocketException ||
          Request.Exception is System.IO.IOException)
      {
        this.ResultState = ResultStateType.NetworkIssue;
      }
      else
      {
        this.ResultState = ResultStateType.ErrorResponse;
      }

      return ResultState;
    }
  }
}
