/*
 * Enums for Photon networking settings: matchmaking, serialization, ownership, logging, property
 * targets, receivers and server connection.
 */
using System;

/// <summary>
/// Byte-backed, with explicit values 0 to 2.
/// </summary>
public enum MatchmakingMode : byte
{
    FillRoom = 0,
    SerialMatching = 1,
    RandomMatching = 2
}

public enum OnSerializeRigidBody
{
    OnlyVelocity,
    OnlyAngularVelocity,
    All
}

public enum OnSerializeTransform
{
    OnlyPosition,
    OnlyRotation,
    OnlyScale,
    PositionAndRotation,
    All
}

public enum OwnershipOption
{
    Fixed,
    Takeover,
    Request
}

public enum PhotonLogLevel
{
    ErrorsOnly,
    Informational,
    Full
}

public enum PickupCharacterState
{
    Idle,
    Walking,
    Trotting,
    Running,
    Jumping
}

/// <summary>
/// The Flags attribute comes from System; GameAndActor is 3, the bitwise OR of Game (1) and Actor
/// (2), so it tests true for both flags.
/// </summary>
[Flags]
public enum PropertyTypeFlag : byte
{
    None = 0,
    Game = 1,
    Actor = 2,
    GameAndActor = 3
}

/// <summary>
/// Byte-backed; Others is 0, so a default ReceiverGroup means Others.
/// </summary>
public enum ReceiverGroup : byte
{
    Others = 0,
    All = 1,
    MasterClient = 2
}

public enum ServerConnection
{
    MasterServer,
    GameServer,
    NameServer
}

public enum ViewSynchronization
{
    Off,
    ReliableDeltaCompressed,
    Unreliable,
    UnreliableOnChange
}
