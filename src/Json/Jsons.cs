/*
 * Two enums: the kinds of token a JSON reader meets, and the kinds of value a parsed JSON node
 * holds.
 */
using System;

namespace Json
{
    internal enum TokenKind
    {
        None,
        BeginObject,
        EndObject,
        BeginArray,
        EndArray,
        String,
        Number,
        Colon,
        Comma,
        True,
        False,
        Null,
        EOF,
    }

    internal enum JsonObjectType
    {
        Root,
        Object,
        Array,
        String,
        Number,
        True,
        False,
        Null,
    }
}
