/*
 * Creates a step under a ProcessElement and returns the step, its scope and its label together.
 */
using App.Facility;

namespace Engine
{
	interface IStepFactory
	{
		StepCreationResult CreateAndInitStep(ProcessElement parent, ProcessContext parentInit);
	}
}
