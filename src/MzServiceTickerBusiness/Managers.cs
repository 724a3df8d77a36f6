/*
 * Binds each of these entity types to BaseManager with no added behaviour, so each manager's table
 * is named after its entity type.
 */
using MzServiceTickerModel;

namespace MzServiceTickerBusiness
{
    public class EnterpriseManager : BaseManager<Enterprise>
    {
    }

    public class ContractManager : BaseManager<Contract>
    {
    }

    public class UserContractManager : BaseManager<UserContract>
    {
    }

    public class LicenseManager : BaseManager<License>
    {
    }

    public class LogManager : BaseManager<Log>
    {
    }
}
