using Xunit;

// Tests that use the engine stand-in share its static state, so they run one after another.
[CollectionDefinition("Engine", DisableParallelization = true)]
public class EngineCollection { }
