/*
 * Names nine classification categories; None, listed first, is zero and therefore the default
 * value.
 */
namespace PeakObjectIdentifier;

public enum Classification
{
    None,
    Terrain,
    Normal,
    Luggage,
    FakeLuggage,
    HostileUninteractive,
    Special,
    Esoteric,
    HostileInteractive,
}
