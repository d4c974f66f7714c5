/*
 * Application user type; it adds nothing to UserBase from the domain-services library.
 */
using System.ServiceModel.DomainServices.Server.ApplicationServices;

namespace WSReport.Web.Model
{
    public class User : UserBase
    {
    }
}
