using System;
using System.Linq;
using Calrora.Internal;
using Calrora.Internal.Utility;
using UnityEngine;
using Xunit;

namespace Calrora.Tests
{
    /// <summary>
    /// The error reports: which exceptions reach the backend and what a report carries.
    /// </summary>
    [Collection("Engine")]
    public class ErrorRuleTests
    {
        [Fact]
        public void EachExceptionTypeIsReportedOnceWithTheCurrentAd()
        {
            RuleTests.FreshEngine();
            using var backend = new Backend();
            var repository = new SessionRepository(new PlayerPrefsUtility(new SemanticVersionManager()));
            // As the start makes it: with no object of its own, each report gets a temporary one.
            var handler = new ExceptionHandler(new WebRequestFactory(repository), new ApplicationUtility());
            string[] Reports() => backend.Server.Lines.Where(line => line.StartsWith("POST /v2/errors")).ToArray();

            handler.CurrentAdId = "ad-7";
            handler.RecordException(new GifTexturesDecodeException("first"));
            handler.RecordException(new GifTexturesDecodeException("second"));
            // Exceptions of other kinds are all reported as one unknown kind.
            handler.RecordException(new InvalidOperationException("plain"));
            handler.RecordException(new FormatException("another plain"));

            RuleTests.RunUntil(() => Reports().Length == 2 && GameObject.Find("CalroraErrorRecordingCoroutineExecutor") == null);
            EngineHost.RunFor(0.5f);
            var reports = Reports();
            Assert.Equal(2, reports.Length);
            Assert.Contains(reports, report => report.Contains("key=ok status=200") && report.Contains("\"code\":903,\"message\":\"first\"")
                                               && report.Contains("\"ad\":{\"id\":\"ad-7\"}"));
            Assert.Contains(reports, report => report.Contains("\"message\":\"plain\""));
        }
    }
}
