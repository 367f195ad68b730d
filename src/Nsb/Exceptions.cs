/*
 * Returns a JavaScript Error object with the message 'Not implemented'.
 */
using System;

namespace Nsb {
    public static class Exceptions {
        public static Exception NotImplementedException() {
            return (Exception)Script.Literal("new Error('Not implemented')");
        }
    }
}
