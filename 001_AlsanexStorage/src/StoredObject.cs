/*
 * A positional record carries an object's key, SHA-256 text, byte size and content type, and
 * compares equal by all four values.
 */
namespace Alsanex.Storage;

public sealed record StoredObject(
    string Key,
    string Sha256,
    long SizeBytes,
    string ContentType);
