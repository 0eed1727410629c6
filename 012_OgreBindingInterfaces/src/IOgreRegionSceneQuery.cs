/*
 * A disposable region query, built from a box or a volume, whose Execute yields
 * OgreSceneQueryResult values.
 */
using System;
using System.Collections.Generic;
using AldaLix;

namespace OgreBindingInterfaces;

public interface IOgreRegionSceneQuery : IDisposable
{
    IEnumerable<OgreSceneQueryResult> Execute();
}
