/*
 * Records whether an executable was found, its path, the probed paths and the detection source.
 */
using System.Collections.Generic;

namespace ZensaLix.Application.Contracts;

public sealed record BinaryResolutionResult(bool Found, string? ExecutablePath, IReadOnlyList<string> ProbedPaths, string DetectionSource);
