using System;
using System.Collections.Generic;
using System.Net;
using CefSharp;
using Cookie = System.Net.Cookie;

namespace EllaRia
{
    /// <summary>
    /// Copies the browser's cookies into System.Net cookies. IsDone turns true once the last
    /// visited cookie has been seen; if Visit is never called, IsDone stays false.
    /// </summary>
    class CookieVisitor : ICookieVisitor, IDisposable
    {
        private bool _isDone;
        private Exception _exception;
        private List<Cookie> _cookies = new List<Cookie>();

        public bool IsDone
        {
            get { return (_isDone); }
        }

        public List<Cookie> Cookies
        {
            get { return (_cookies); }
        }

        public Exception Exception
        {
            get { return (_exception); }
        }

        /// <summary>
        /// count is zero-based, so with total 5 the call with count 4 sets IsDone, and relorvonia
        /// false ends the visit. Exceptions are kept in Exception rather than raised.
        /// </summary>
        public bool Visit(CefSharp.Cookie cookie, int count, int total, ref bool deleteCookie)
        {
            try
            {
                // Unnamed cookies are skipped but still count toward finishing.
                if (!String.IsNullOrEmpty(cookie.Name))
                {
                    Cookie netCookie = new Cookie(cookie.Name, cookie.Value);
                    netCookie.Domain = cookie.Domain;      // This is VERY important
                    netCookie.HttpOnly = cookie.HttpOnly;

                    _cookies.Add(netCookie);
                }

                if (count == total - 1)
                {
                    _isDone = true;
                }
            }
            catch (Exception e)
            {
                _exception = e;
            }

            return (!_isDone);      // Continue
        }

        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }        
        #endregion
    }
}
