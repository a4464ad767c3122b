// Namespaces that scripts import (DailyGift.cs, DailyGiftItem.cs) but whose classes none of them uses.
namespace Valbezo.Attributes
{
}

namespace Valbezo.DailyMission
{
}
