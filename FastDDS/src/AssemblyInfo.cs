// The message types made from IDL (their own wrapper module) hand payloads, handles and their type
// support to these wrappers through the internal getCPtr/constructor members.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("IDL")]
