/*
 * Hands an exception to a handler found by reflection, or throws it again when no handler is
 * found. The handler is queued on the current thread's dispatcher at ApplicationIdle priority, so
 * it runs after this call has returned.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

internal class ExceptionReporter {
    [DebuggerNonUserCode]
    public static void ReportException(Exception exception) {
        MethodInfo handleExceptionMethod = null;
    
        string searchNamespace = typeof(AssemblyUtilities).Namespace;
        Type[] types = typeof(ExceptionReporter).Assembly.GetTypes();
        for(int i = 0, n = types.Length; i < n; i++) {
            Type type = types[i];
            if (type.Namespace == searchNamespace) {
                MethodInfo[] methods = type.GetMethods(BindingFlags.NonPublic | BindingFlags.Static);
                // A type qualifies only with exactly one non-public static method, so adding a
                // second such method to the handler type stops it from being found.
                if (methods.Length == 1 && methods[0].ReturnType == typeof(Exception)) {
                    handleExceptionMethod = methods[0];
                    break;
                }
            }
        }
        if (handleExceptionMethod != null) {
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, Delegate.CreateDelegate(typeof(UnhandledExceptionHandler), handleExceptionMethod), exception);
        } else {
            throw exception;
        }
    }

    private delegate Exception UnhandledExceptionHandler(Exception exception);
}
