// Transactions entered and listed from a client's money cell; db/finances/transact.json read back.
import { test, before, after } from 'node:test';
import assert from 'node:assert/strict';
import { readFileSync } from 'node:fs';
import { join } from 'node:path';
import { openAdmin, until } from './helpers/host.mjs';

let host, page, errors, close;
const stored = () => readFileSync(join(host.dataDir, 'db', 'finances', 'transact.json'), 'utf8');
const annTx = () => { try { return JSON.parse(stored()).filter((t) => t.email === 'ann.lee@example.com'); } catch { return []; } };
const day = (d) => d.toLocaleDateString('en-US');
const money = (email) => page.locator('#YesPlayLove tbody tr', { hasText: email }).locator('td.Money');
async function openEntry(email) {
  const b = await money(email).boundingBox();
  await page.mouse.move(b.x + b.width / 2, b.y + b.height / 2, { steps: 3 });
  await page.mouse.dblclick(b.x + b.width / 2, b.y + b.height / 2);
  await page.waitForSelector('div.PnxPop.EnTx');
  return b;
}
const msg = () => page.textContent('div.EnTx p.Msg');
const submit = () => page.click('div.EnTx button.Submit');

before(async () => {
  ({ host, page, errors, close } = await openAdmin());
  await page.click('#TelteTixTabs a[href="#TabReceipients"]');
  await page.waitForSelector('#YesPlayLove table.PnxClientList');
});
after(() => close?.());

test('a double-click on the money cell opens the Transaction popup beside it; a payment and a credit are stored', async () => {
  assert.match(await money('ann.lee@example.com').getAttribute('class'), /Bright/);
  assert.match(await money('dan.wu@example.com').getAttribute('class'), /Dim/);
  const cell = await openEntry('ann.lee@example.com');
  const pop = await page.locator('div.PnxPop.EnTx').boundingBox();
  assert.ok(Math.abs(pop.y - (cell.y - 100)) < 2, 'popup 100px above the cell');
  assert.equal(await page.textContent('div.EnTx h2'), 'Transaction');
  assert.equal(await page.textContent('div.EnTx h4'), 'Ann Lee <ann.lee@example.com>');
  assert.equal(await page.inputValue('div.EnTx input.Date'), day(new Date()));
  assert.equal(await page.locator('div.EnTx select.Event option').count(), 9);
  assert.deepEqual(await page.$$eval('div.EnTx select.Type option', (o) => o.map((x) => x.value)), ['pmt', 'crdt', 'dntn', 'adj']);
  await page.selectOption('div.EnTx select.Event', 'pnb');
  await page.fill('div.EnTx input.Date', '1/15/2020');
  await page.fill('div.EnTx input.Amount', '30');
  await submit();
  await until(() => annTx().length === 2);
  await page.waitForSelector('div.PnxPop', { state: 'detached' });

  await openEntry('ann.lee@example.com');
  await page.selectOption('div.EnTx select.Type', 'crdt');
  await page.fill('div.EnTx input.Amount', '12.5');
  await submit();
  await until(() => annTx().length === 3);
  const [, pay, credit] = annTx();
  assert.deepEqual([pay.type, pay.category, pay.amount, pay.item, pay.date], ['pmt', 'pnb', 30, 'tnx', new Date('1/15/2020').getTime()]);
  assert.deepEqual([credit.type, credit.category, credit.amount, credit.date], ['crdt', 'ypl', -12.5, new Date(day(new Date())).getTime()]);
  assert.deepEqual(errors, []);
});

test('a zero or blank amount and dates after today, before 10/1/2012 or unreadable give their messages and store nothing', async () => {
  const before = stored();
  await openEntry('dan.wu@example.com');
  for (const amount of ['0', '']) {
    await page.fill('div.EnTx input.Amount', amount);
    await submit();
    assert.equal(await msg(), 'please fill in an amount', amount);
  }
  await page.click('div.EnTx input.Amount');
  assert.equal(await msg(), '');
  await page.fill('div.EnTx input.Amount', '5');
  for (const date of [day(new Date(Date.now() + 86400000)), '9/30/2012', 'next friday']) {
    await page.fill('div.EnTx input.Date', date);
    await submit();
    assert.equal(await msg(), 'please fill in valid date in mm/dd/yyyy format', date);
  }
  await page.click('div.EnTx img.Closer');
  assert.equal(await page.locator('div.PnxPop, div.PnxPopHider').count(), 0);
  await page.waitForTimeout(300);
  assert.equal(stored(), before);
});

test('hovering the money cell lists the transactions with their total, credits in red; leaving the list closes it', async () => {
  const b = await money('ann.lee@example.com').boundingBox();
  await page.mouse.move(b.x + b.width / 2, b.y + b.height / 2, { steps: 3 });
  await page.waitForSelector('div.PnxPopSplash div.PnxPop.EnSh');
  assert.equal(await page.textContent('div.EnSh h4'), 'Ann Lee <ann.lee@example.com>');
  const rows = await page.$$eval('div.EnSh tbody.List tr', (r) => r.map((x) => [...x.cells].map((c) => c.textContent)));
  assert.deepEqual(rows, [[day(new Date(1362157200000)), 'Yes Play Love', 'payment', '45.00'],
    ['1/15/2020', 'Book Sale', 'payment', '30.00'], [day(new Date()), 'Yes Play Love', 'credit', '-12.50']]);
  assert.equal(await page.textContent('div.EnSh td.Total + td.Money'), '62.50');
  assert.equal(await page.$eval('div.EnSh td.Money.Red', (c) => getComputedStyle(c).color), 'rgb(187, 0, 0)');
  // into the list (it sits left of the cell), then out of it
  await page.mouse.move(b.x - 60, b.y + b.height / 2, { steps: 5 });
  assert.equal(await page.locator('div.PnxPop.EnSh').count(), 1);
  await page.mouse.move(5, b.y + b.height / 2, { steps: 5 });
  assert.equal(await page.locator('div.PnxPop, div.PnxPopSplash').count(), 0);
});
