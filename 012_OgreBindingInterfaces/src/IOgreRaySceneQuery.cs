/*
 * A disposable query whose Execute yields OgreSceneQueryResult values.
 */
using System;
using System.Collections.Generic;
using AldaLix;

namespace OgreBindingInterfaces;

public interface IOgreRaySceneQuery : IDisposable
{
    IEnumerable<OgreSceneQueryResult> Execute();
}
