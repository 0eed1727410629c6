/*
 * A parameter tied to one experiment response. List values for it come from the add-in's response
 * hook, given that response and this parameter. ReadParameter rebuilds one from XML and appends it
 * to the response's parameter list.
 */
using System.Collections.Generic;
using System.Xml;
using AddInContexts;
using GalteZa;
using GalteZa.Extensions;

namespace AddInRegistry;

internal class ResponseParameter : ExperimentParameterBase
{
    #region Members

    private ExperimentResponse _experimentResponse;

    #endregion

    internal ResponseParameter(ExperimentResponse response, string name, ExperimentParameterType type, string constraintExpression, string description) : base(name, type, constraintExpression,
        description)
    {
        _experimentResponse = response;
    }

    /// <summary>
    /// Used only by ReadParameter, where ReadXml fills in the base fields afterwards.
    /// </summary>
    private ResponseParameter(ExperimentResponse response)
    {
        _experimentResponse = response;
    }

    #region Implementation

    internal ExperimentResponse GetSourceKey() => _experimentResponse;

    protected override IEnumerable<string> GetParameterListValuesFromAddIn(IExperimentationAddIn addIn)
        => addIn.GetResponseParameterListValues(_experimentResponse, this);

    #endregion

    #region XML

    internal static ResponseParameter ReadParameter(XmlReader reader, LoadContext context, ExperimentResponse response)
    {
        // Nothing is read and null is returned unless the reader sits on a parameter element.
        if (reader.Name == ParameterElementName)
        {
            ResponseParameter p = new (response);
            p.ReadXml(reader);
            response.GetParameterList().Add(p);
            return p;
        }

        return null;
    }

    #endregion
}
