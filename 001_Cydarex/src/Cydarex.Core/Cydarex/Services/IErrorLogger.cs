/*
 * Contract for logging exceptions, with a separate SetUp member.
 */
using System;

namespace Cydarex.Services
{
    public interface IErrorLogger
    {
        void Log(Exception ex);

        void SetUp();
    }
}
