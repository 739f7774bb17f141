/*
 * Delegate turning a method name and a RestSharp response into an exception to throw.
 */
using System;
using RestSharp;

namespace CircleSDK.Client
{
    public delegate Exception ExceptionFactory(string methodName, IRestResponse response);
}
