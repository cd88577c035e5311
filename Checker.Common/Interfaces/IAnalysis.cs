using System;
using Checker.Common.Models;

namespace Checker.Common.Interfaces
{
    /// <summary>
    /// Модуль анализа, как его видит хост
    /// </summary>
    public interface IAnalysis
    {
        string ServiceKey { get; }

        event Action<UrlAnalysis, string> StartWorking;
        event Action Finished;
        event Action<IResult> NewResult;

        void Start(UrlAnalysis[] urls);
        void Stop();
    }
}
