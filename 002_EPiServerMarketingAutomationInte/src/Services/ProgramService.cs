/*
 * Registers the Pardot implementation of IProgramService with the service locator. Every member
 * throws NotImplementedException, so creating a program, listing all programs, or filtering
 * programs by status or by profile and status always fails with an exception instead of returning
 * data. The class is excluded from code coverage.
 */
using EPiServer.MarketingAutomationIntegration.Core.Enums;
using EPiServer.MarketingAutomationIntegration.Domain;
using EPiServer.MarketingAutomationIntegration.Services;
using EPiServer.ServiceLocation;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace EPiServer.MarketingAutomationIntegration.Pardot.Services
{
    [ServiceConfiguration(typeof(IProgramService))]
    [ExcludeFromCodeCoverage]
    public class ProgramService : IProgramService
    {
        public void CreateProgram(IProgram newProgram)
        {
            throw new System.NotImplementedException();
        }

        public IEnumerable<IProgram> GetAllPrograms()
        {
            throw new System.NotImplementedException();
        }

        public IEnumerable<IInProgram> GetProgramsByProfileAndStatus(Profile profile, ProgramStatus status)
        {
            throw new System.NotImplementedException();
        }

        public IEnumerable<IProgram> GetProgramsByStatus(ProgramStatus status)
        {
            throw new System.NotImplementedException();
        }
    }
}
