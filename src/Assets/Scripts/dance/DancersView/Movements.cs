namespace Movements
{
}
