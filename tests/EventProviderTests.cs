/*
 * Checks that the runtime's event provider for the engine's recognition events lets go of its
 * connections on Dispose. A stub connection point container hands out a Point behind a COM
 * wrapper. The provider is built through reflection on that container and advises the Point as
 * handlers are added. On Dispose it must unadvise the same cookies.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using TIGERLib;
using Xunit;

namespace Tests
{
    /// <summary>The interop's event provider, which the runtime builds for the engine's events on Windows.</summary>
    public class EventProviderTests
    {
        /// <summary>A connection point that records the cookies it hands out and takes back.</summary>
        [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
        public class Point : IConnectionPoint
        {
            public List<int> Advised = new List<int>();
            public List<int> Unadvised = new List<int>();

            public void Advise(object pUnkSink, out int pdwCookie)
            {
                // Cookies count up from 1, so each advise gets a distinct, nonzero cookie that
                // Unadvise can be matched against.
                pdwCookie = Advised.Count + 1;
                Advised.Add(pdwCookie);
            }

            public void Unadvise(int dwCookie) { Unadvised.Add(dwCookie); }
            public void GetConnectionInterface(out Guid pIID) { throw new NotImplementedException(); }
            public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) { throw new NotImplementedException(); }
            public void EnumConnections(out IEnumConnections ppEnum) { throw new NotImplementedException(); }
        }

        /// <summary>Lets the Point be reached through a COM wrapper, as the engine's connection point is.</summary>
        [ComImport, Guid("6B1B2A54-3C1E-4C83-9A59-7D0E1C5F2A10")]
        class ComPoint
        {
        }

        class Container : IConnectionPointContainer
        {
            public Point Point = new Point();

            public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
            {
                // The Point goes out through its IUnknown as a ComPoint wrapper, so the provider
                // reaches it as a COM object and not as a plain managed one.
                ppCP = (IConnectionPoint)Marshal.GetTypedObjectForIUnknown(Marshal.GetIUnknownForObject(Point), typeof(ComPoint));
            }

            public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) { throw new NotImplementedException(); }
        }

        [Fact]
        public void DisposeUnadvisesEveryHandlerStillAdded()
        {
            Container container = new Container();
            // The provider type is looked up by name and built through its public constructor that
            // takes the connection point container.
            object provider = typeof(RecognitionClass).Assembly.GetType("TIGERLib._IRecognitionEvents_EventProvider")
                .GetConstructor(BindingFlags.Public | BindingFlags.Instance, null, new[] { typeof(object) }, null).Invoke(new object[] { container });
            _IRecognitionEvents_Event events = (_IRecognitionEvents_Event)provider;
            events.add_ProgressStep((step, name, percent) => 1);
            events.add_EndThread((result, context) => { });

            ((IDisposable)provider).Dispose();
            // List equality compares element by element, so every cookie handed out must come
            // back, as often and in the same order as it was given.
            Assert.Equal(container.Point.Advised, container.Point.Unadvised);
        }
    }
}
